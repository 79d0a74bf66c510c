/*
 * Extension method that joins the ToString text of list items with a separator.
 */
using System.Collections.Generic;

namespace AroundMe
{
    static class GlobalHelpers
    {
        
        
        public static string GetStringFromList<T>(this IList<T> items, string sep)
        {
            var result = string.Empty;
            if(items.Count > 0)
            {
                foreach(var item in items)
                {
                    result += string.Format("{0}{1}", item.ToString(), sep);
                }
                // Drops the trailing separator: 1, 2, 3 with ", " gives "1, 2, 3", and an empty
                // list returns an empty string.
                result = result.Remove(result.Length - sep.Length);
            }
            
            return result;
        }
    }
}
