// Stand-in for the invoicing program's FpManager, which the COM client hands to
// SpecialMethodProxy.FpManager_CanSvrRedFp. It is not the invoicing program: it holds only the member the
// proxy calls, and answers from the blue invoice's code and number alone.
using System.Collections.Generic;

namespace Fp
{
    public class FpManager
    {
        public bool CanSvrRedFp(string bluefpdm, string bluefphm, Dictionary<string, string> checkCodes)
        {
            if (string.IsNullOrEmpty(bluefpdm) || string.IsNullOrEmpty(bluefphm))
            {
                return false;
            }

            checkCodes["bluefpdm"] = bluefpdm;
            checkCodes["bluefphm"] = bluefphm;
            return true;
        }
    }
}
