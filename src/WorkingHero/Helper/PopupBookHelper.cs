/*
 * Lists every book in a table and sells the next level of one. OnTableEntryInit builds each row
 * from the player's stored level for that book and binds the buy button to OnPurchase with the
 * book and that level. OnPurchase checks energy, cash and sale status, and then applies the book's
 * operations and runs the finish callback. It then closes the popup and ends the day, after a
 * level-up notice when the book names a skill.
 */
using UnityEngine;
using System.Collections.Generic;
using WorkingHero.Controller;
using WorkingHero.Data;

namespace WorkingHero.Helper
{
    public class PopupBookHelper : Helper
    {
        /// <summary>
        /// 表
        /// </summary>
        public TableHelper table;
        /// <summary>
        /// 完成弹出框回调
        /// </summary>
        public System.Action OnFinishPopup;
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="callback"></param>
        public void Init(System.Action callback = null)
        {
            base.Init();
            this.OnFinishPopup = callback;
            gameObject.SetActive(true);
            Refresh();
        }
        /// <summary>
        /// 刷新
        /// </summary>
        public override void Refresh()
        {
            EventDelegate onTableEntryInit = new EventDelegate(this, "OnTableEntryInit");
            table.Init(GameController.books.GetCollection<WorkingHero.Data.Model>(), onTableEntryInit, null);
        }
        /// <summary>
        /// 表内容初始化事件
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="labels"></param>
        /// <param name="buttons"></param>
        /// <param name="gameObjects"></param>
        /// <param name="self"></param>
        public void OnTableEntryInit(WorkingHero.Data.Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
        {
            Book book = new Book(entry.jsonNode);
            // The level is read from the player's data under books.<id>.level, and it also selects
            // the level entry used for the name, the description and the price.
            int level = gameController.player.Get<int>("books." + book.id + ".level");
            labels[4].text = book.Get<string>("skillName");
            if (level < book.maxLevel)
            {
                // 是否不出售，则隐藏
                if (book.notForSale)
                {
                    // A row that is not for sale is hidden and left without a buy button. At max
                    // level, maxLevelHide hides the row instead.
                    self.SetActive(false);
                    return;
                }
                labels[0].text = book.Get<string>("levels." + level + ".name");
                labels[1].text = book.Get<string>("levels." + level + ".description");
                labels[2].text = book.maxLevelHide ? level + "/" + book.maxLevel : "LV. " + level;
                // The price is printed with group separators and no decimals; for example, 12500
                // becomes "12,500" in a culture that groups with commas.
                labels[3].text = string.Format("{0:n0}", book.Get<decimal>("levels." + level + ".price"));
                EventDelegate onPurchase = new EventDelegate(this, "OnPurchase");
                // The level is bound when the row is built, so OnPurchase charges the price of the
                // level shown in this row.
                onPurchase.parameters[0] = new EventDelegate.Parameter(book);
                onPurchase.parameters[1] = new EventDelegate.Parameter(level);
                buttons[0].onClick.Add(onPurchase);
                // The fill is level over maxLevel; for example, 2 of 5 gives 0.4.
                gameObjects[0].GetComponent<UIProgressBar>().value = (float)level / (float)book.maxLevel;
                gameObjects[1].SetActive(true);
            } else
            {
                // 是否等级满时隐藏
                if (book.maxLevelHide)
                {
                    self.SetActive(false);
                    return;
                }
                labels[0].text = book.Get<string>("maxLevelName");
                labels[2].text = "[c][ffc400]LV. MAX[/c]";
                labels[1].text = book.Get<string>("maxLevelDescription");
                labels[3].text = string.Empty;
                gameObjects[0].GetComponent<UIProgressBar>().value = 1;
                gameObjects[1].SetActive(false);
            }
        }
        /// <summary>
        /// 购买按钮回调事件
        /// </summary>
        /// <param name="book"></param>
        public void OnPurchase(Book book, int level)
        {
            // Checks run in the order energy, cash, sale status. The first one that fails shows a
            // notice and returns before anything is charged.
            gameController.buttonSoundController.PlayBtnPurchase();
            // 是否体力不够，则提示体力不够
            if (gameController.player.energy < -gameController.player.energyAction)
            {
                // energyAction is negated for the test: with energy 3 and energyAction -5, 3 < 5,
                // so the purchase stops.
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("insufficientEnergy"));
                return;
            }

            // 是否钱不够，则提示钱不够
            decimal price = book.Get<decimal>("levels." + level + ".price");
            if (price > gameController.player.cash)
            {
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("insufficientCash"));
                return;
            }
            // 是否此书籍不出售，则提示等级打满
            if (book.notForSale)
            {
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("maxLevel"));
                return;
            }
            // The price is cast to int, so any fraction is dropped from the amount charged.
            gameController.player.cash -= (int)price;
            foreach (Operation operation in book.operations)
            {
                operation.Execute(gameController.player, book.variables, new Model(book.jsonNode));
            }
            gameController.player.lastAction = 25;
            gameController.Action();
            if (OnFinishPopup != null)
            {
                OnFinishPopup();
                // Cleared after one call, so the popup's callback cannot run twice.
                OnFinishPopup = null;
            }
            gameController.ClosePopup();
            if (!string.IsNullOrEmpty(book.Get<string>("skillName")))
            {
                // EndDay is passed as the notice callback, so the day ends once the level-up
                // notice has played, with the skill name filling &value1&.
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("levelUp"), new System.Action(gameController.EndDay), book.Get<string>("skillName"), 0);
            }
            else
            {
                gameController.EndDay();
            }
        }
    }
}
