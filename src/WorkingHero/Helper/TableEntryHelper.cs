/*
 * Fills one table row from a Model. Init copies model values into labels by matching keys, then
 * passes the model and the row's widget lists to the table's init delegate. It stores any refresh
 * delegate and finally calls Refresh, which executes that stored delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WorkingHero.Data;

namespace WorkingHero.Helper
{
    /// <summary>
    /// Table entry helper.
    /// </summary>
    public class TableEntryHelper : Helper
    {
        public List<string> keys = new List<string>();
        public List<UILabel> labels = new List<UILabel>();
        public List<UIButton> buttons = new List<UIButton>();
        public List<GameObject> gameObjects = new List<GameObject>();
        public EventDelegate onTableEntryRefresh;

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="model">Data.</param>
        public void Init(Model model, EventDelegate onTableEntryInit, EventDelegate onTableEntryRefresh)
        {
            // 初始化顯示
            if (labels.Count > 0 && keys.Count > 0 && labels.Count == keys.Count)
            {
                // Auto-fill runs only when both lists are non-empty and the same length; labels[i]
                // gets the model's value at keys[i].
                for (int i = 0; i < labels.Count; i++)
                {
                    labels[i].text = model.Get<string>(keys[i]);
                }
            }

            // 執行註冊在Table的Init方法
            if (onTableEntryInit != null)
            {
                // The parameters are written into the passed delegate before each Execute, so one
                // delegate object serves every row in turn. Its target must take these five
                // arguments in this order.
                onTableEntryInit.parameters[0] = new EventDelegate.Parameter(model);
                onTableEntryInit.parameters[1] = new EventDelegate.Parameter(labels);
                onTableEntryInit.parameters[2] = new EventDelegate.Parameter(buttons);
                onTableEntryInit.parameters[3] = new EventDelegate.Parameter(gameObjects);
                onTableEntryInit.parameters[4] = new EventDelegate.Parameter(gameObject);
                onTableEntryInit.Execute();
            }

            // 註冊在Table的Refresh方法
            if (onTableEntryRefresh != null)
            {
                // A null argument leaves any refresh delegate stored earlier in place.
                this.onTableEntryRefresh = onTableEntryRefresh;
            }

            // 刷新
            Refresh();
        }

        /// <summary>
        /// 刷新顯示
        /// </summary>
        public override void Refresh()
        {
            if (onTableEntryRefresh != null)
            {
                onTableEntryRefresh.Execute();
            }
        }
    }
}
