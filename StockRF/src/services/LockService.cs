/*
 * Keeps a registry of elements locked on the server and releases them. LockDocument stores an
 * entry keyed by document code whose callback sends the unlock, and then sends the lock through
 * XGESLOCK. UnlockDocument removes the entry and sends the unlock. The registry is static, so all
 * instances share it, and each new LockService replaces it with an empty dictionary.
 * UnlockAllElements runs every stored callback and then empties the registry.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models.factories;
using System.Collections.Generic;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.interfaces;
using com.jallarel.dotnet.stocksrf.services.interfaces;

namespace com.jallarel.dotnet.stocksrf.services
{
	public class LockService : ILockService
	{
		public enum LockStatus { Lock, Unlock }

		/// <summary>
		/// Integer sent to the server as XSNS for each status: 1 for Unlock and 2 for Lock.
		/// </summary>
		public static Dictionary<LockStatus, int> LockStatusCorrespondence = new Dictionary<LockStatus, int>() {
			{LockStatus.Unlock, 1},
			{LockStatus.Lock, 2}
		};

		protected static IDictionary<string, LockedElement> _lockedElements;

		public LockService()
		{
			_lockedElements = new Dictionary<string, LockedElement>();
		}

		/// <summary>
		/// A duplicate name is ignored, so the first element and its callback are kept.
		/// </summary>
		public virtual void LockElement(LockedElement element)
		{
			if (!_lockedElements.ContainsKey(element.Name))
			{
				_lockedElements.Add(element.Name, element);
			}
		}

		public virtual void UnlockElement(string lockedElementName)
		{
			if (_lockedElements.ContainsKey(lockedElementName))
			{
				_lockedElements.Remove(lockedElementName);
			}
		}

		/// <summary>
		/// If the same code is locked twice, the original callback is kept, but another lock
		/// request is still sent.
		/// </summary>
		public virtual void LockDocument(IDocumentX3 document)
		{
			var lockedElement = LockedElementFactory.New(document.Code, () =>
			{
				ManageWebServiceLock(document, LockStatus.Unlock);
			});
			LockElement(lockedElement);
			ManageWebServiceLock(document, LockStatus.Lock);
		}

		public virtual void UnlockDocument(IDocumentX3 document)
		{
			UnlockElement(document.Code);

			ManageWebServiceLock(document, LockStatus.Unlock);
		}

		protected virtual void ManageWebServiceLock(IDocumentX3 document, LockStatus lockStatus)
		{
			SubProgSimpleParams subParams = new SubProgSimpleParams();
			subParams.Set("XUSER", User.Current.Code);
			subParams.Set("XSITE", User.Current.Site.Code);
			subParams.Set("XVCRNUM", document.Code);
			subParams.Set("XABREV", document.Type.Abbreviation);
			subParams.Set("XSNS", GetLockStatusInteger(lockStatus));

			var wServiceMouvement = new WebService("XGESLOCK", subParams);
			VerticalApp.WebServiceServerManager.Execute(wServiceMouvement);
		}

		public virtual void UnlockAllElements()
		{
			// Callbacks run over a copy, so a callback may change _lockedElements without
			// invalidating the loop.
			Dictionary<string, LockedElement> _lockedElementsCloned = new Dictionary<string, LockedElement>();
			foreach (KeyValuePair<string, LockedElement> lockedElementCouple in _lockedElements)
			{
				_lockedElementsCloned.Add(lockedElementCouple.Key, lockedElementCouple.Value);
			}
			foreach (LockedElement t in _lockedElementsCloned.Values)
			{
				t.UnlockAction();
			}
			_lockedElements.Clear();
		}

		public static int GetLockStatusInteger(LockStatus lockStatus)
		{
			return LockStatusCorrespondence[lockStatus];
		}
	}
}
