using UnityEngine;
using WorkingHero.Controller;
using WorkingHero.Data;

namespace WorkingHero.Helper
{
    /// <summary>
    /// Buys a shop item through the store's billing service. A paid purchase is added to the
    /// player's items and saved; an unpaid one only tells the player.
    /// </summary>
    public class IAPurchase : Helper
    {
        public void BuyItem(Item item)
        {
            Init();
            Store.Billing.Purchase(item.productIdentifier, paid =>
            {
                if (!paid)
                {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("IAP_failed"));
                    return;
                }
                Player player = gameController.player;
                string key = "items." + item.id;
                // count is the number of purchases, the figure the shop's limit check reads.
                player.Set(key + ".id", item.id);
                player.Set(key + ".purchasedQty", player.Get(key + ".purchasedQty") + (item.packageQty > 0 ? item.packageQty : 1));
                player.Set(key + ".count", player.Get(key + ".count") + 1);
                PlayerPrefs.SetString("save_" + SystemInfo.deviceUniqueIdentifier, player.jsonNode.ToString());
                PlayerPrefs.Save();
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("IAP_thanks"));
            });
        }
    }
}
