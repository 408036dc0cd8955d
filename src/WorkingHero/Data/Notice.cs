/*
 * One notice entry: id and text come from the JSON, while type, replaceText1 and callback are
 * in-memory properties that callers set on the instance and that are never written to the JSON.
 */
using System;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class Notice : Model
    {
        public Notice(JSONNode json)
            : base(json)
        {

        }

        public string id
        {
            get
            {
                return Get<string>("id");
            }
        }

        public string text
        {
            get
            {
                return Get<string>("text");
            }
        }

        public int type
        {
            get;set;
        }

        public string replaceText1
        {
        	get;set;
        }

        public Action callback
        {
            get;set;
        }
    }
}
