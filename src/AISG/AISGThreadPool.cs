using System;
using System.Collections.Generic;

namespace Swap_Configuration.AISG
{
    /// <summary>
    /// One background worker thread runs queued tasks one at a time, in arrival order, so serial
    /// link access is never concurrent.
    /// </summary>
    public class AISGThreadPool : IDisposable
    {
        private System.Threading.EventWaitHandle _whandle;
        private System.Threading.Thread _worker;
        private static AISGThreadPool _sharedInstance = new AISGThreadPool();



        private readonly object _taskQLocker = new object();
        private Queue<AISGTask> task_q = new Queue<AISGTask>();

        private readonly object _locker = new object();
        private bool _exitThread;




        public static AISGThreadPool getSharedAISGThreadPool()
        {
            return _sharedInstance;
        }



        public AISGThreadPool()
        {
            _whandle = new System.Threading.AutoResetEvent(false);

            task_q = new Queue<AISGTask>();
            _exitThread = false;


            _worker = new System.Threading.Thread(DoWork);
            _worker.IsBackground = true;
            _worker.Start();
        }

        public void EnqueueTask(AISGTask task)
        {
            lock (_taskQLocker)
            {
                task_q.Enqueue(task);
            }
            // Signalled outside the lock. The auto-reset event wakes the worker if it is waiting
            // on an empty queue.
            _whandle.Set();
        }

        /// <summary>
        /// Only sets a flag. The worker sees it on its next loop, and a worker blocked in WaitOne
        /// needs another Set before it notices.
        /// </summary>
        public void ExitThread()
        {
            lock (_locker)
            {
                _exitThread = true;
            }
        }

        public void Dispose()
        {
            ExitThread();
            // Wakes a worker that waits on an empty queue, so it sees the flag and Join returns.
            _whandle.Set();
            _worker.Join();
            _whandle.Close();
        }

        public void DoWork(object obj)
        {
            while (true)
            {
                AISGTask task = null;

                lock (_taskQLocker)
                {
                    if (task_q.Count > 0)
                        task = task_q.Dequeue();
                }
                // The exit flag is checked after a dequeue, so a task taken at that moment is
                // dropped rather than run.
                if (_exitThread)
                    return;

                if (task != null)
                {
                    // Poller tasks are matched by type name and run directly, without the
                    // reflection call or the completion event. A pass that throws is logged, and
                    // the worker goes on with the queue.
                    if ((task.ClassName != null) && (task.ClassName.ToString() == "Swap_Configuration.AISG.AISGPoller"))
                    {
                        try
                        {
                            AISGPoller.getSharedInstance().poll(null);
                        }
                        catch (Exception ex)
                        {
                            CSLog.Output.WriteLine(task.MethodName + ": " + ex.Message);
                        }
                    }
                    else
                    {
                        AISGTask.ScriptTaskEventArgs args = new AISGTask.ScriptTaskEventArgs();

                        // The target must be a public static method that takes a single
                        // List<object> and returns Global.TestResult.
                        try
                        {
                            args.TestResults = (Global.TestResult)(task.ClassName).InvokeMember(task.MethodName, System.Reflection.BindingFlags.Public |
                                        System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.InvokeMethod, null, null, new object[] { task.Args });
                        }
                        catch (Exception ex)
                        {
                            // A script that throws, or a name that does not exist, completes its
                            // task with an Error result, and the worker goes on with the queue.
                            Exception cause = ex.InnerException ?? ex;
                            args.TestResults = new Global.TestResult(Global.TestResult.enumTestStatus.Error, task.MethodName + ": " + cause.Message);
                            CSLog.Output.WriteLine(args.TestResults.results);
                        }

                        task.taskCompletedEventCallBack(args);
                    }
                }
                else
                {
                    _whandle.WaitOne();
                }
            }
        }
    }
}
