/*
 * Shows the item shop. Refresh fills tableShop from the item catalog, and OnShopTableEntryInit
 * draws each item with either the player's owned count or the remaining purchase allowance, wiring
 * the item's button to OnPurchase. OnPurchase answers bypass items with a thank-you notice,
 * refuses items whose purchase limit is reached, and otherwise hands the item to
 * purchaser.BuyItem.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using WorkingHero.Controller;
using WorkingHero.Data;

namespace WorkingHero.Helper
{
	public class PopupItemHelper : Helper
	{
		public TableHelper tableShop;
		public IAPurchase purchaser;

		public PopupItemHelper ()
		{
		}

		public void Init(Action callback = null)
		{
			base.Init ();

			gameObject.SetActive (true);

			Refresh ();
		}

		public override void Refresh()
		{
			EventDelegate shopCallback = new EventDelegate (this, "OnShopTableEntryInit");

			tableShop.Init (GameController.items.GetCollection<Model> (), shopCallback);
		}

		public void OnShopTableEntryInit(Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
		{
			Item catalogItem = new Item (entry.jsonNode);

			Item playerItem = gameController.player.GetItemById (catalogItem.id);

			// Stays 0 when the player does not own the item.
			int count = 0;
			if (playerItem != null) {
				count = playerItem.qty;
			}

			// A package quantity above 0 is appended to the name, so a quantity of 5 adds "x5".
			labels [0].text = catalogItem.name + (catalogItem.packageQty > 0 ? "x" + catalogItem.packageQty :string.Empty);
			labels [1].text = catalogItem.description;
			labels [4].text = catalogItem.price.ToString ();

			gameObjects [1].SetActive (false);
			gameObjects [2].SetActive (false);

			// A purchaseLimit of 0 or less means no limit, and the owned count is shown. Otherwise
			// the remaining allowance is shown: a limit of 3 with 1 owned shows "2". At 0 or
			// below, gameObjects[0] is hidden.
			if (catalogItem.purchaseLimit <= 0) {
				labels [2].text = count.ToString ();
			} else {
				labels [3].text = (catalogItem.purchaseLimit - count).ToString ();
				if (catalogItem.purchaseLimit - count <= 0) {
					gameObjects[0].SetActive (false);
				}
			}

			EventDelegate callback = new EventDelegate (this, "OnPurchase");
			callback.parameters [0] = new EventDelegate.Parameter (catalogItem);

			buttons [0].onClick.Add (callback);
		}

		public void OnPurchase(Item item)
		{
			gameController.buttonSoundController.PlayBtnPurchase();
			if (item.bypass) {
				gameController.noticeHelper.StartNotice (GameController.notices.GetNoticeById ("IAP_thanks"));
				return;
			}

			// The limit is checked against the stored "items.<id>.count", not the qty used for
			// display.
			if (item.purchaseLimit > 0 && gameController.player.Get<int> ("items." + item.id + ".count") >= item.purchaseLimit) {
				gameController.noticeHelper.StartNotice (GameController.notices.GetNoticeById ("itemPurchaseLimit"));
				return;
			}
			
			purchaser.BuyItem(item);
		}
	}
}
