/*
 * Drives the intersite transfer workflow for the current user. It keeps the selected transfer, the
 * scanned transaction and the known lines as shared state between calls. Each operation packs
 * parameters into SubProgSimpleParams and runs a named server subprogram. SetTransaction must run
 * before the scan, check or cancel methods, because they read IntersiteTransferTransaction.
 * IntersiteTransfer must also be set before scanning, deleting pallets or validating, since its
 * sites and number go into every call. The already-integrated check additionally needs
 * IntersiteTransferLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class IntersiteTransferService : IIntersiteTransferService
    {
        /// <summary>
        /// Static key string, not used by the members shown here.
        /// </summary>
        public static string IntersiteTransferServiceKey = "IntersiteTransferServiceKey"; 

        public virtual IntersiteTransferTransaction IntersiteTransferTransaction { get; set; }
        public virtual List<IntersiteTransfer> IntersiteTransferList { get; set; }
        public virtual List<StockLine> IntersiteTransferLines { get; set; }
        public virtual IntersiteTransfer IntersiteTransfer { get; set; }
        public virtual Pallet CurrentPallet { get; set; }
        public virtual string NavigationDetailToList { get; set; }

        /// <summary>
        /// Lists the transfers from the current user's site to the given destination site. The list
        /// is returned rather than stored in IntersiteTransferList.
        /// </summary>
        public virtual List<IntersiteTransfer> DoGetIntersiteTransferList(string pSiteDestination)
        {
            List<IntersiteTransfer> intersiteTransferList = new List<IntersiteTransfer>();

            SubProgSimpleParams subProgParams = new SubProgSimpleParams();

            subProgParams.Set("XUSER", User.Current.Code);
            subProgParams.Set("XSITORI", User.Current.Site.Code);
            subProgParams.Set("XSITDES", pSiteDestination);

            WebService ws = new WebService("XLISPREPA", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);

            var x3Table = ws.GetTable();

            // When the call returns no table, the result is an empty list, not null.
            if (x3Table != null)
            {
                foreach (var x3TableLine in x3Table.Lines)
                 {
                     string numero = x3TableLine.Get("XNUMPREP");
                     string site_origine = x3TableLine.Get("XFCYORI");
                     string site_code_origne = x3TableLine.Get("XFCYNOR");
                     string site_destination = x3TableLine.Get("XFCYDES");
                     string site_code_destination = x3TableLine.Get("XFCYNAM");
                     DateTime date_creation = x3TableLine.GetDate("XCREDAT");
                     string user_creation = x3TableLine.Get("XCREUSR");
                     int nombre_palette = x3TableLine.GetInt32("XNBPAL");

                    Site site = SiteFactory.New(site_origine, site_code_origne);
                    Site siteD = SiteFactory.New(site_destination, site_code_destination);
                    // Only the creator code is known from the row, so the user is built with an
                    // empty second value.
                    User user = UserFactory.New(user_creation, "");
                    IntersiteTransfer it = IntersiteTransferFactory.New(numero, site, siteD, date_creation, user, User.Current, nombre_palette);
                    
                    intersiteTransferList.Add(it);
                }
            }
            return intersiteTransferList;
        }

        public virtual void ValidateIntersiteTransfer()
        {
            // Without a selected transfer, nothing is sent to the server.
            if (IsIntersiteTransferValid())
            {
                // The number returned by the validation call is not used here.
                ValidateIntersiteTransferWsCall();
            }
        }

        protected virtual bool IsIntersiteTransferValid()
        {
            return IntersiteTransfer != null;
        }

        public virtual bool AreStockLinesAlreadyIntegrated()
        {
            bool result = false;
            // True as soon as at least one scanned pallet code matches a pallet in
            // IntersiteTransferLines.
            if (GetAlreadyScannedPalletListFromStockLines().Count > 0)
            {
                result = true;
            }
            return result;
        }

        public virtual void CancelScannedStockLines()
        {
            foreach(Pallet pallet in GetAlreadyScannedPalletListFromStockLines())
            {
                // Removes each matched pallet from the selected transfer on the server.
                DeletePalletFromCurrentIntersiteTransfer(pallet);
            }
        }

        /// <summary>
        /// Matches the transaction's stock lines to IntersiteTransferLines by pallet code and keeps
        /// the first match for each. A pallet that appears on several scanned lines is added once
        /// per line.
        /// </summary>
        protected virtual List<Pallet> GetAlreadyScannedPalletListFromStockLines()
        {
            List<Pallet> result = new List<Pallet>();
            foreach (StockLine ligneS in IntersiteTransferTransaction.GetLignesStock())
            {
                StockLine line = IntersiteTransferLines.Find(t => t.Palette.Code.Equals(ligneS.Palette.Code));
                // Scanned lines with no matching known line are skipped.
                if (line != null && line.Palette != null)
                {
                    result.Add(line.Palette);
                }
            }
            return result;
        }

        public virtual void ProcessIntersiteTransferScan()
        {
            // Keeps first-seen order: codes A, B, A give A then B, so two create calls are made.
            List<string> uniquePallets = new List<string>();
            foreach (StockLine stockLine in IntersiteTransferTransaction.GetLignesStock())
            {
                if (!uniquePallets.Contains(stockLine.CodePalette))
                {
                    uniquePallets.Add(stockLine.CodePalette);
                }
            }

            foreach (string sPallet in uniquePallets)
            {
                // The pallet is always built for the transfer's origin site. After the loop,
                // CurrentPallet holds the last pallet processed.
                CurrentPallet = PalletFactory.New(sPallet, IntersiteTransfer.SiteOrigine);

                AddPalletToCurrentIntersiteTransfer(CurrentPallet);
            }
        }

        protected virtual void DeletePalletFromCurrentIntersiteTransfer(Pallet pSSCC)
        {
            SubProgSimpleParams subProgParams = new SubProgSimpleParams();

            // Uses the transfer's origin site, whereas DeleteIntersiteTransfer uses the current
            // user's site.
            subProgParams.Set("XSITE", IntersiteTransfer.SiteOrigine.Code);
            subProgParams.Set("XPALNUM", pSSCC.Code);
            subProgParams.Set("XNUMPREP", IntersiteTransfer.Numero);

            WebService ws = new WebService("XSUPLIGPRE", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);
        }

        protected virtual void AddPalletToCurrentIntersiteTransfer(Pallet pSSCC)
        {
            SubProgSimpleParams subProgParams = new SubProgSimpleParams();

            // Sends the transaction code, user zone and both sites along with the pallet, so that
            // the server can create the line in this transfer.
            subProgParams.Set("XTF", IntersiteTransferTransaction.Code);
            subProgParams.Set("XUSER", User.Current.Code);
            subProgParams.Set("XSITE", IntersiteTransfer.SiteOrigine.Code);
            subProgParams.Set("XCODZONE", User.Current.Site.Zone);
            subProgParams.Set("XFCYDES", IntersiteTransfer.SiteDestination.Code);
            subProgParams.Set("XPALNUM", pSSCC.Code);
            subProgParams.Set("XNUMPREP", IntersiteTransfer.Numero);

            WebService ws = new WebService("XCRELIGPRE", subProgParams);

            VerticalApp.WebServiceServerManager.Execute(ws);
        }

        public virtual void DeleteIntersiteTransfer(string pTransferNumber)
        {
            SubProgSimpleParams subProgParams = new SubProgSimpleParams();

            subProgParams.Set("XSITE", User.Current.Site.Code);
            subProgParams.Set("XNUMPREP", pTransferNumber);
            
            WebService ws = new WebService("XSUPPREPA", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);
        }

        protected virtual string ValidateIntersiteTransferWsCall()
        {
            SubProgSimpleParams subProgParams = new SubProgSimpleParams();

            subProgParams.Set("XTF", IntersiteTransferTransaction.Code);
            subProgParams.Set("XUSER", User.Current.Code);
            subProgParams.Set("XSITE", IntersiteTransfer.SiteOrigine.Code);
            subProgParams.Set("XCODZONE", User.Current.Site.Zone);
            subProgParams.Set("XFCYDES", IntersiteTransfer.SiteDestination.Code);
            // The automatic receipt option is sent as 1 or 0.
            subProgParams.Set("XRECEIPT", IntersiteTransferTransaction.IntersiteTransferAutomaticReceipt ? 1 : 0);
            subProgParams.Set("XNUMPREP", IntersiteTransfer.Numero);

            WebService ws = new WebService("XVALIDPREP", subProgParams);

            VerticalApp.WebServiceServerManager.Execute(ws);
            // Reads the output field XSDHNUM after the call has run.
            return ws.GetField("XSDHNUM");
        }

        public virtual void SetTransaction(String scan, String scan2)
        {
            // Builds the transaction from two scanned values, replacing any transaction held
            // before.
            this.IntersiteTransferTransaction = IntersiteTransferTransactionFactory.GetIntersiteTransferStockLinesTransaction(scan, scan2);
        }

        public virtual String GetTransactionMessage()
        {
            // The return message comes from the transaction last set by SetTransaction.
            return IntersiteTransferTransaction.MessageRetour;
        }
    }
}
