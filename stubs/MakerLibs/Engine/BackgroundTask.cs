// Stand-in for the maker's background-task library LORVAVEX.PROCNASA.BackgroundTask: the callback object a form hands to
// a long-running process (CLS_BackgroundCallBack), which the process uses to report its steps (FireEvent) and through
// which the form sends back requests (GralCallBack). Only the members the in-build code calls.
using System;

namespace LORVAVEX.PROCNASA.BackgroundTask
{
    /// <summary>One report of a background process: the step and its messages.</summary>
    public class CLS_BackgroundResponseInfo
    {
        public string StepCustom { get; set; }
        public string MssgGral { get; set; }
        public string MssgDet { get; set; }
    }

    /// <summary>The event argument that carries one report.</summary>
    public class CLS_BackgroundResponse : EventArgs
    {
        public CLS_BackgroundResponse(CLS_BackgroundResponseInfo response)
        {
            Response = response;
        }

        public CLS_BackgroundResponseInfo Response { get; private set; }
    }

    /// <summary>The link between a background process and the one that follows it.</summary>
    public class CLS_BackgroundCallBack
    {
        public delegate void BackgroundCallBackHandler(object sender, CLS_BackgroundResponse e);

        /// <summary>Raised for every report fired through this callback.</summary>
        public event BackgroundCallBackHandler GralCallBack;

        /// <summary>Hands one report to every subscriber.</summary>
        public void FireEvent(CLS_BackgroundResponseInfo response)
        {
            BackgroundCallBackHandler handler = GralCallBack;
            if (handler != null)
            {
                handler(this, new CLS_BackgroundResponse(response));
            }
        }
    }
}
