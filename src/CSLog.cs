/*
 * Funnels log text from any thread into one queue that a single background worker drains into
 * System.Diagnostics.Trace, writing each message under its category and flushing it. A static
 * constructor creates the shared instance, and the nested AISG, Output and LogTest helpers reach
 * it through getSharedInstance and EnqueueMessage. The worker waits on an auto-reset event while
 * the queue is empty, and each enqueue signals it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Swap_Configuration {
    internal class CSLog : IDisposable {
        private EventWaitHandle _whandle;
        private Thread _worker;

        private static CSLog _sharedInstance;         //singleton pattern uses this object
        readonly object _msgQLocker;

        private Queue<Message> log_q;

        readonly object _locker;
        bool _exitThread;

        public CSLog() {
            // Auto-reset: each Set releases one WaitOne and then resets, and a Set with no waiter
            // stays signaled, so a message enqueued just before the worker waits still wakes it.
            _whandle = new AutoResetEvent(false);
            _msgQLocker = new object();
            log_q = new Queue<Message>();
            _locker = new object();
            _exitThread = false;
            _worker = new Thread(new ParameterizedThreadStart(DoWork));
            // A background thread, so it does not keep the process alive at exit.
            _worker.IsBackground = true;
            _worker.Start();
        }

        static CSLog() {
            // Runs once, on first use of CSLog, which is when the worker thread starts.
            _sharedInstance = new CSLog();
        }

        public static CSLog getSharedInstance() {
            return _sharedInstance;
        }

        public void EnqueueMessage(Message msg) {
            lock( _msgQLocker ) {
                log_q.Enqueue(msg);
            }
            // Signaled after the enqueue, so the message is already in the queue when the worker
            // wakes and checks it.
            _whandle.Set();
        }


        public void ExitThread() {
            lock( _locker ) { _exitThread = true; }
        }

        public void Dispose() {
            ExitThread();
            // Wakes the worker if it waits on an empty queue, so it sees the exit flag.
            _whandle.Set();
            _worker.Join();
            _whandle.Close();
        }
        public void DoWork(object obj) {
            while (true) {
                Message msg = null;
                lock( _msgQLocker ) {
                    if( log_q.Count > 0 ) {
                        msg = log_q.Dequeue();
                    }
                }
                // Checked after each dequeue, so once the flag is set the loop ends even if
                // messages remain.
                if( _exitThread ) {
                    return;
                }

                if( msg != null ) {
                    System.Diagnostics.Trace.Write(msg.text, msg.category.ToString());
                    System.Diagnostics.Trace.Flush();
                }
                else {   //if log_q is empty
                    _whandle.WaitOne();
                }
            }
        }



        /// <summary>
        /// Polls the queue count every 100 ms until it reads zero. The worker may still be writing
        /// the last dequeued message when this returns.
        /// </summary>
        public void WaitUntilLogQEmpty() {
            int count = 0;
            do {
                if(count != 0) 
                    Utils.sleep(100);
                lock( _msgQLocker ) {
                    count = log_q.Count;
                }
            } while(count > 0);
        }

        public class Message {
            public string text { get; set; }
            public TextboxTraceListener.Category category { get; set; }
            public Message(TextboxTraceListener.Category category, string txt) {
                this.text= txt;
                this.category = category;
            }
        }

        public class AISG {
            public static void WriteLine(string msg) {
                // Null messages are dropped here; Output.WriteLine has no such check.
                if( msg == null ) return;
                CSLog.getSharedInstance().EnqueueMessage(new Message(TextboxTraceListener.Category.AISG, msg));
            }
        }

        public class Output {
            public static void WriteLine(string msg) {
                CSLog.getSharedInstance().EnqueueMessage(new Message(TextboxTraceListener.Category.Output, msg));
            }

            public static void WriteCount(CountType type, int count) {
                // For example, type Error with count 3 queues "3 Errors"; any other value queues
                // just the number.
                switch( type ) {
                case CountType.Error:
                    CSLog.getSharedInstance().EnqueueMessage(new Message(TextboxTraceListener.Category.Output, count.ToString() + " Errors"));
                    break;
                default:
                    CSLog.getSharedInstance().EnqueueMessage(new Message(TextboxTraceListener.Category.Output, count.ToString()));
                    break;
                }
            }

            public enum CountType {
                Error,
            }


            /// <summary>
            /// The counters live in static fields shared by all callers. Step, Error, Info and
            /// Warning do nothing before an Init or after Done.
            /// </summary>
            public class LogTest {

                static int testStep;
                static int testErrCount;
                static bool testDidInit;

                public static void Init(string msg) {
                    testStep = 0;
                    testErrCount = 0;
                    testDidInit = true;


                    Output.WriteLine("");
                    Output.WriteLine(">>> Test = " + msg);
                }

                public static void Init() {
                    testStep = 0;
                    testErrCount = 0;
                    testDidInit = true;
                }

                public static void Init(int testStep, int testErrCount) {
                    LogTest.testStep = 0;
                    LogTest.testErrCount = 0;
                    testDidInit = true;
                }

                public static void Step(string msg) {
                    if( !testDidInit ) return;

                    // Incremented before printing, so the first Step after Init prints "Step1:
                    // ...".
                    ++testStep;
                    Output.WriteLine("Step" + testStep.ToString() + ": " + msg);
                }
                public static Global.TestResult Error(string msg) {
                    // When not initialized, returns a default-constructed TestResult and counts no
                    // error.
                    if( !testDidInit ) return new Global.TestResult();
                    ++testErrCount;
                    Output.WriteLine("Error: " + msg);
                    return new Global.TestResult(Global.TestResult.enumTestStatus.Fail, msg);
                }
                public static void Info(string msg) {
                    if( !testDidInit ) return;
                    Output.WriteLine(msg);
                }

                public static void Warning(string msg) {
                    if( !testDidInit ) return;
                    Output.WriteLine("Warning: " + msg);
                }

                public static void Done() {
                    if( !testDidInit ) return;
                    if( testErrCount > 0 ) Output.WriteLine(testErrCount.ToString() + " Errors");
                    // Cleared before waiting, so later calls are ignored while the queue drains.
                    // Done then blocks the caller until the queue is empty.
                    testDidInit = false;
                    CSLog.getSharedInstance().WaitUntilLogQEmpty();
                }

                /// <summary>
                /// The counters keep their values after Done until the next Init resets them.
                /// </summary>
                public static int GetErrorCount() {
                    return testErrCount;
                }

                public static int GetTestStep() {
                    return testStep;
                }
            }

        }

    }
}
