/*
 * Pairs a name with an Action stored as UnlockAction. Both come from the constructor and stay
 * writable.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class LockedElement
    {
        public string Name { get; set; }
        public Action UnlockAction { get; set; }
        public LockedElement(string name, Action unlockAction)
        {
            Name = name;
            UnlockAction = unlockAction;
        }
    }
}
