/*
 * Loads the books resource at construction and wraps each top-level child as a Book. Init must run
 * first because it is what fills jsonNode.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class BookCollection : Model
    {
        public List<Book> collection = new List<Book>();
        public BookCollection()
            : base("Data/books.json")
        {
            Init();
            foreach (JSONNode node in jsonNode.Children)
            {
                collection.Add(new Book(node));
            }
        }
    }
}
