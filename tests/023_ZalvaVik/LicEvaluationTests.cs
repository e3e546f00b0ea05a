using System;
using Xunit;
using ZalvaVik;

namespace Tests.ZalvaVik
{
    // Every job's CheckEval asks the licence evaluator first; the licence server can't be had, so
    // the evaluator refuses and the check fails.
    public class LicEvaluationTests
    {
        [Fact]
        public void TheEvaluatorRefusesAsCheckEvalAsksIt()
        {
            // Set up as the CheckEval copies do (001 AuditTaskRunner.EvaluationAndFormEvents.cs), through the Fennodex
            // name that some of them use.
            Vss_LicEvaluation objLic = new Fennodex_LicEvaluation();
            objLic.SetAppPath(System.IO.Path.GetTempPath());
            objLic.ProductLongName = "Pelvera Office 365 Management Suite";
            objLic.ProductShortName = "Office 365 Suite";
            objLic.ProductVersion = "6.3";
            objLic.ModuleName = "Audit and Compliance Reports";
            objLic.ModuleVersion = "3.2";
            objLic.SetCopyrightString("Copyright");
            bool blnRetVal = false;
            objLic.SetProductTitle("Pelvera Office 365 Management Suite", ref blnRetVal);

            // Registration: 0 leaves the licence type unchanged.
            Assert.Equal(0, (short)objLic.RegisterProduct());
            // Evaluation: VSSEvalTypeExpired (0), and the period is over.
            short evalType = 1;
            Assert.Equal(0, (short)objLic.Evaluation("Office 365 Suite", "6.3", evalType));
            Assert.True(objLic.IsEvalPeriodExpired);

            // No limit is granted: CheckEval's parse fails and the limit is 0.
            int limit;
            try
            {
                limit = int.Parse(objLic.LicenseLimit["records"]);
            }
            catch
            {
                limit = 0;
            }
            Assert.Equal(0, limit);
            Assert.Equal(string.Empty, objLic.LicenseType);
        }
    }
}
