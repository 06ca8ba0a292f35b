/*
 * Holds one queued unit of work: a type, the name of a public static method on it, and one
 * argument list. The worker thread invokes that method and reports its result through the
 * completion event.
 */
using System;
using System.Collections.Generic;


namespace Swap_Configuration.AISG
{
    [Serializable]
    public class AISGTask
    {


        public delegate void OnTaskCompleteDelegate(AISGTask sender, ScriptTaskEventArgs e);

        public event OnTaskCompleteDelegate OnTaskComplete;

        public void taskCompletedEventCallBack(ScriptTaskEventArgs e)
        {
            // Skips raising when no handler is subscribed; handlers run on the worker thread.
            if (OnTaskComplete != null)
            {
                OnTaskComplete(this, e);
            }
        }


        private Type _className;
        public Type ClassName
        {
            get { return _className; }
            set { _className = value; }
        }


        private string _methodName;
        public string MethodName
        {
            get { return _methodName; }
            set { _methodName = value; }
        }

        /// <summary>
        /// Passed as the invoked method's single argument, so even null fills one parameter.
        /// </summary>
        private List<object> _args = null;
        public List<object> Args
        {
            get { return _args; }
            set { _args = value; }
        }

        public class ScriptTaskEventArgs : EventArgs
        {
            public string TestConditions { get; set; }
            public Global.TestResult TestResults { get; set; }
        }
    }
}
