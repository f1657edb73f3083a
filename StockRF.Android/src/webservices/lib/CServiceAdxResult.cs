/*
 * Copies a web service result into a subclass that can render itself as readable text. dump builds
 * a description of status, messages and result XML through the private addDescrInSB helpers, which
 * format each entry as id=[value].
 */
using System;
using System.Text;

namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices.lib
{
	public class CServiceAdxResult : wsvcandroid.CAdxResultXml
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aAdxResultXml"></param>
		public CServiceAdxResult(wsvcandroid.CAdxResultXml aAdxResultXml)
		{
			// Plain field assignment, so this object refers to the same messages array and strings
			// as the source result.
			messages = aAdxResultXml.messages;
			resultXml = aAdxResultXml.resultXml;
			status = aAdxResultXml.status;
			technicalInfos = aAdxResultXml.technicalInfos;
		}

		/// <summary>
		/// Create a dump of the result
		/// </summary>
		/// <returns></returns>
		public string dump()
        {
			StringBuilder vSB = new StringBuilder();
			addDescrInSB(vSB, "Status", "" + status);
			// Any status of 0 or more counts as valid. With a negative status only the first two
			// entries are written, and messages and XML are skipped.
			bool vStatus = status > -1;
			vSB.Append('\n');
			addDescrInSB(vSB, "HasValidStatus", "" + vStatus);
			if (vStatus)
			{
				int vNbMess = messages.Length;
				vSB.Append('\n');
				addDescrInSB(vSB, "nbMess", "" + vNbMess);
				for (int x = 0; x < vNbMess; x++)
				{
					vSB.Append('\n');
					addDescrInSB(vSB, "" + x, messages[x].type, messages[x].message);
				}
				String vResultXml = resultXml;
				bool vHasResult = vResultXml != null;
				// No newline is appended first, so this entry follows the last message on the same
				// line, after a separating space.
				addDescrInSB(vSB, "HasResultXml", "" + vHasResult);
				if (vHasResult)
				{
					vSB.Append('\n');
					addDescrInSB(vSB, "ResultXml", "\n" + vResultXml + "\n");
				}
			}
			return vSB.ToString();
		}
        /// <summary>
        /// ////////////////////////////////////////////////// STATIC or private methods ///////////////////////////////////////////////////
        /// </summary>
        /// <param name="aSB"></param>
        /// <param name="aId"></param>
        /// <param name="aValue"></param>
        /// <param name="aValueB"></param>
        /// <returns></returns>
        private static StringBuilder addDescrInSB(StringBuilder aSB, string aId, String aValue, String aValueB)
		{
			// Joins the two values with " | ", so message 0 of type 1 with text "x" renders as
			// 0=[1 | x].
			return addDescrInSB(aSB, aId, aValue + " | " + aValueB);
		}

		/// <summary>
		/// ////////////////////////////////////////////////// STATIC methods ///////////////////////////////////////////////////
		/// </summary>
		/// <param name="aSB"></param>
		/// <param name="aId"></param>
		/// <param name="aValue"></param>
		/// <returns></returns>
		private static StringBuilder addDescrInSB(StringBuilder aSB, string aId, string aValue)
		{
			// Adds a space between entries unless the builder is empty or already ends with a
			// newline. Example: after "Status=[1]\n" the next entry starts directly as
			// "HasValidStatus=[True]".
			if (aSB.Length > 0 && aSB.Length > 0 && aSB.ToString().LastIndexOf('\n') != aSB.Length - 1)
			{
				aSB.Append(' ');
			}
			aSB.Append(aId);
			aSB.Append("=[");
			aSB.Append(aValue);
			aSB.Append(']');
			return aSB;
		}


	}
}
