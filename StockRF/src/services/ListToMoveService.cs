/*
 * Handles moves along a list. It reads scans against list lines, toggles line states on the
 * server, and locks or unlocks a list both on the server and in the app's LockService.
 * ListToMoveTransaction is the shared state: the option flags and the return message are read from
 * it, and GetListToMoveLineFromControlScan stores its result in ListToMoveSelectedNumeroLine. Lock
 * and Unlock each pair an XGESLCKXLR call with a local LockService registration or release.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using System;
using ListStatus = com.jallarel.dotnet.stocksrf.models.ListToMove.ListStatus;

namespace com.jallarel.dotnet.stocksrf.services
{
	public class ListToMoveService : IListToMoveService
{
	public static string
		ListToMoveServiceKey = "ListToMoveServiceKey",
		ListToMoveTransactionKey = "ListToMoveTransactionKey",
		ListToMoveIndiceKey = "ListToMoveIndiceKey",
		ListToMoveKey = "ListToMove",
		ListToMoveLineKey = "ListToMoveLineKey",
		ListToMoveCompleted = "ListToMoveCompleted",
		StockConsultationReturnKey = "StockConsultationReturnKey";

	public virtual ListToMoveTransaction ListToMoveTransaction { get; set; }

	public virtual ListToMoveTransaction ListToMoveSelectTransaction { get; set; }

	/// <summary>
	/// False when there is no transaction or no option.
	/// </summary>
	public virtual bool IsSuspendEnabled => GetIsSuspendEnabled();

	public virtual bool IsAnomalyEnabled => GetIsAnomalyEnabled();

	public virtual int ListToMoveSelectedNumeroLine { get; set; }

	/// <summary>
	/// Raw overload that sends the state and the line number as strings. The protected overload
	/// below takes a ListStatus instead.
	/// </summary>
	public virtual void DoMaJEtatListe(ListToMove listToMove, int pEtat, int pNumLigne)
	{
		SubProgSimpleParams spParams = new SubProgSimpleParams();
		spParams.Set("XLISTE", listToMove.Code);
		spParams.Set("XLIGNE", pNumLigne.ToString());
		spParams.Set("XETAT", pEtat.ToString());

		WebService ws = new WebService("XLISMAJETA", spParams);
		VerticalApp.WebServiceServerManager.Execute(ws);
	}

	public virtual void GetListToMoveLineFromControlScan(string scan, ListToMoveLine line)
	{
		var siteCode = User.Current.Site.Code;
		var listCode = line.ListeADeplacer.Code;
		// Requires ListToMoveTransaction; its 128 flag is converted by ConvertWS.BoolToX3int.
		var norme128 = ConvertWS.BoolToX3int(ListToMoveTransaction.Norme128);

		SubProgSimpleParams spParams = new SubProgSimpleParams();
		spParams.Set("XSITE", siteCode);
		spParams.Set("XSCAN", scan);
		spParams.Set("XLISTE", listCode);
		spParams.Set("XTF128", norme128);
		spParams.Set("XLVLIN", line.NumeroLigne);
		WebService ws = new WebService("XCONTSCAN", spParams);
		VerticalApp.WebServiceServerManager.Execute(ws);

		var DBNumeroLigne = ws.GetInt32("XLIGNE");
		// The line number answered by the server, not line.NumeroLigne, becomes the selected line.
		ListToMoveSelectedNumeroLine = DBNumeroLigne;
	}

	public virtual void Lock(ListToMove listToMove)
	{
		// The server lock is taken first, then the local registration follows.
		ManageWebServiceLock(listToMove, LockService.LockStatus.Lock);
		ManageListToMoveLock(listToMove, LockService.LockStatus.Lock);
	}

	public virtual void Unlock(ListToMove listToMove)
	{
		ManageWebServiceLock(listToMove, LockService.LockStatus.Unlock);
		ManageListToMoveLock(listToMove, LockService.LockStatus.Unlock);
	}

	protected virtual void ManageWebServiceLock(ListToMove listToMove, LockService.LockStatus lockStatus)
	{
		SubProgSimpleParams spParams = new SubProgSimpleParams();
		spParams.Set("XUSER", User.Current.Code);
		spParams.Set("XSITE", User.Current.Site.Code);
		spParams.Set("XLRNUM", listToMove.Code);
		spParams.Set("XSNS", LockService.GetLockStatusInteger(lockStatus));

		WebService ws = new WebService("XGESLCKXLR", spParams);
		VerticalApp.WebServiceServerManager.Execute(ws);
	}

	protected virtual void ManageListToMoveLock(ListToMove listToMove, LockService.LockStatus lockStatus)
	{
		if (lockStatus.Equals(LockService.LockStatus.Lock))
		{
			// The registered element carries a callback that sends the server unlock for this
			// list.
			VerticalApp.LockService.LockElement(LockedElementFactory.New(listToMove.Code, delegate
			{
				ManageWebServiceLock(listToMove, LockService.LockStatus.Unlock);
			}));
		}
		else
		{
			// The local release uses only the list code; Unlock sends the server unlock just
			// before this.
			VerticalApp.LockService.UnlockElement(listToMove.Code);
		}
	}

	public virtual void UpdateListToMoveStatus(ListToMove listToMove, ListToMoveLine listToMoveLine, ListStatus status)
	{
		// Works as a toggle. Asking for Suspended on a line already Suspended sets it back to
		// Typed, and otherwise sets Suspended; Anomaly works the same way. Any other status
		// changes nothing. Example: a Typed line asked for Anomaly becomes Anomaly, and asking
		// again returns it to Typed.
		switch (status)
		{
			case ListStatus.Suspended:
			{
				if (listToMoveLine.EtatLigne.Equals(ListStatus.Suspended))
				{
					DoMaJEtatListe(listToMove, listToMoveLine, ListStatus.Typed);
				}
				else
				{
					DoMaJEtatListe(listToMove, listToMoveLine, ListStatus.Suspended);
				}

				return;
			}
			case ListStatus.Anomaly:
			{
				if (listToMoveLine.EtatLigne.Equals(ListStatus.Anomaly))
				{
					DoMaJEtatListe(listToMove, listToMoveLine, ListStatus.Typed);
				}
				else
				{
					DoMaJEtatListe(listToMove, listToMoveLine, ListStatus.Anomaly);
				}

				return;
			}
		}
	}

	protected virtual void DoMaJEtatListe(ListToMove listToMove, ListToMoveLine listToMoveLine, ListStatus status)
	{
		SubProgSimpleParams spParams = new SubProgSimpleParams();
		spParams.Set("XLISTE", listToMove.Code);
		spParams.Set("XLIGNE", listToMoveLine.NumeroLigne.ToString());
		// The status is sent as the integer given by ListToMove.GetIntFromListStatus.
		spParams.Set("XETAT", ListToMove.GetIntFromListStatus(status));

		WebService ws = new WebService("XLISMAJETA", spParams);
		VerticalApp.WebServiceServerManager.Execute(ws);
	}

	protected virtual bool GetIsSuspendEnabled()
	{
		return ListToMoveTransaction?.Option?.IsSuspendEnabled ?? false;
	}

	protected virtual bool GetIsAnomalyEnabled()
	{
		return ListToMoveTransaction?.Option?.IsAnomalyEnabled ?? false;
	}

	public virtual string GetTransactionMessage()
	{
		// Reads MessageRetour from the transaction, so ListToMoveTransaction must be set.
		return ListToMoveTransaction.MessageRetour;
	}
}
}
