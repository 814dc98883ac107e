/*
 * Pairs a calculation string with an ordered list of field balances, which starts empty rather
 * than null; the first entry serves as the primary field, and an empty list gives null.
 */
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public class BalanceCalculation
    {
        List<BalanceValue> balance=new List<BalanceValue>();

        public string Calculation { get; set; }

        public List<BalanceValue> Balance
        {
            get { return balance; }
            set { balance = value; }
        }

        public BalanceValue PrimaryField 
        {
            get 
            { 
                if (balance.Count > 0) return balance[0];
                return null;
            }
        }
    }
}
