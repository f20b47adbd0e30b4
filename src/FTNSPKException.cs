/*
 * Carries a native error code and its message text out of FTNSPKControl.CreateExceptionAndError.
 * The message is also given to the base Exception, so Message and ErrorMessage hold the same text.
 */
using System;
using System.ComponentModel;

namespace SelroLix.NSPK
{
    [Description("FTNSPKControl exception class")]
    public class FTNSPKException : Exception
    {
        private FTNSPKErrorCode FErrorCode;
        private string FErrorMessage;

        public FTNSPKException(FTNSPKErrorCode FTErrorCode, string FTErrorMessage)
            : base(FTErrorMessage)
        {
            FErrorCode = FTErrorCode;
            FErrorMessage = FTErrorMessage;
        }

        public FTNSPKErrorCode ErrorCode
        {
            get { return FErrorCode; }
        }

        public string ErrorMessage
        {
            get { return FErrorMessage; }
        }
    }
}
