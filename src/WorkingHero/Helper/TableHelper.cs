/*
 * Rebuilds a UITable from a list of Models. It destroys the existing children, adds one prefab row
 * per item named by the item's id or its sibling index, and initializes each row's
 * TableEntryHelper with the shared delegates. It then repositions the table.
 */
using System.Collections.Generic;
using UnityEngine;
using WorkingHero.Data;

namespace WorkingHero.Helper
{
    /// <summary>
    /// Table helper.
    /// </summary>
    public class TableHelper : Helper
    {
        public UITable table;
        public GameObject objTableEntryPrefab;

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// 初始化表
        /// </summary>
        /// <param name="onTableEntryInit">On status initialize.</param>
        /// <param name="onTableEntryRefresh">On status refresh.</param>
        public void Init(List<Model> collection, EventDelegate onTableEntryInit = null, EventDelegate onTableEntryRefresh = null)
        {
            if (table == null)
            {
                // The UITable is looked up on first use if none was assigned.
                table = this.gameObject.GetComponent<UITable>();
            }
            //清空原有的子節點
            NGUITools.DestroyChildren(this.transform);
            // 初始化列表
            foreach (var item in collection)
            {
                var go = NGUITools.AddChild(this.gameObject, objTableEntryPrefab);
                if (!string.IsNullOrEmpty(item.Get<string>("id")))
                    go.name = item.Get<string>("id");
                else
                    go.name = go.transform.GetSiblingIndex().ToString();
                var entryHelper = go.GetComponent<TableEntryHelper>();
                // 初始化各列元素
                if (entryHelper != null)
                    entryHelper.Init(item, onTableEntryInit, onTableEntryRefresh);
            }
            // 刷新顯示
            Refresh();
        }

        /// <summary>
        /// 刷新顯示
        /// </summary>
        public override void Refresh()
        {
            table.Reposition();
        }
    }
}
