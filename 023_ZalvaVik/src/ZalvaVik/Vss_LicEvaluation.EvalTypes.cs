// STAND-IN (see Vss_LicEvaluation.cs): the evaluation result's conversions to the enums the
// callers keep it in.
using MailSuite.Support;
using SPOnlineReporter;

namespace ZalvaVik
{
    public partial class Vss_LicEvaluation
    {
        public partial struct EvalResult
        {
            public static implicit operator Valuestore.VSSEvalType(EvalResult r) { return (Valuestore.VSSEvalType)r.value; }
            public static implicit operator Valuestore.FENNODEXEvalType(EvalResult r) { return (Valuestore.FENNODEXEvalType)r.value; }
            public static implicit operator SPProduct.VSSEvalType(EvalResult r) { return (SPProduct.VSSEvalType)r.value; }
            public static implicit operator SPProduct.FENNODEXEvalType(EvalResult r) { return (SPProduct.FENNODEXEvalType)r.value; }
            public static implicit operator Product.EvalTypeEnum(EvalResult r) { return (Product.EvalTypeEnum)r.value; }
        }
    }
}
