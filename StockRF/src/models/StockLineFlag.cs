/*
 * Stores boolean flags keyed by FlagList in a dictionary. A flag that was never set reads as
 * false, and setting one adds or overwrites its entry. The dictionary given to the second
 * constructor is stored by reference, so the caller and this object share changes.
 */
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class StockLineFlag
    {
        public enum FlagList
        {
            isExcluded = 0,
            
        }

        protected Dictionary<FlagList, bool> _FlagDictionnary;
        public StockLineFlag()
        { 
           _FlagDictionnary = new Dictionary<FlagList, bool>();
        }
        public StockLineFlag(Dictionary<FlagList, bool> flags)
        { 
           _FlagDictionnary = flags;
        }

        public bool GetFlagValue(FlagList flag)
        {
           bool value;
            // A missing key and a stored false both give false.
            return (_FlagDictionnary.TryGetValue(flag, out value) && value);
        }

        public void SetFlagValue(FlagList flag, bool value)
        {
            if ( _FlagDictionnary.ContainsKey(flag))
            {
                _FlagDictionnary[flag] = value;

            }
            else
            {
                _FlagDictionnary.Add(flag, value);
            }
        }

    }
}
