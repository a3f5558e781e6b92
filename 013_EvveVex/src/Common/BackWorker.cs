/*
 * Runs a Start delegate on a thread-pool thread, then calls Finish on the dispatcher of the thread
 * that created the worker. Status moves from Queued to Running, then to Completed, Canceled or
 * Faulted, and any thrown exception is kept in Exception. Cancellation is cooperative: Cancel only
 * sets a flag, which Start must poll through CancelRequest or ThrowCancel. Post and Send let Start
 * run callbacks on the creator's dispatcher.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace Common
{
    public class BackWorker
    {
        public BackWorker(Action<BackWorker> start, Action<BackWorker> finish)
        {
            Dispatcher = Dispatcher.CurrentDispatcher;

            _Status = BackWorkerStatus.None;
            Start = start;
            Finish = finish;

            // Queued is set before queuing so it cannot overwrite the worker's Running. If queuing
            // fails, Finish runs synchronously here with status None.
            _Status = BackWorkerStatus.Queued;
            if (ThreadPool.QueueUserWorkItem(RunCallback, null))
                return;

            _Status = BackWorkerStatus.None;
            Finish(this);
        }

        private volatile BackWorkerStatus _Status = BackWorkerStatus.None;
        private volatile bool _CancelRequest;
        private Dispatcher Dispatcher;
        private Action<BackWorker> Start, Finish;
        public  Exception Exception;

        public BackWorkerStatus Status
        {
            get { return _Status; }
        }

        /// <summary>
        /// キャンセル要求が出ているか。処理を行っているスレッドがチェックすること。
        /// </summary>
        public bool CancelRequest
        {
            get { return _CancelRequest; }
        }

        public void Cancel()
        {
            _CancelRequest = true;
        }

        /// <summary>
        /// ThrowCancel's OperationCanceledException ends as Canceled. Finish is queued
        /// asynchronously, so it only runs while the creator thread's dispatcher is processing
        /// messages.
        /// </summary>
        private void RunCallback(object obj)
        {
            _Status = BackWorkerStatus.Running;
            try
            {
                Start(this);
                _Status = BackWorkerStatus.Completed;
            }
            catch (OperationCanceledException ex)
            {
                Exception = ex;
                _Status = BackWorkerStatus.Canceled;
            }
            catch (Exception ex)
            {
                Exception = ex;
                _Status = BackWorkerStatus.Faulted;
            }

            Dispatcher.BeginInvoke(Finish, this);
        }

        public void Post(System.Threading.WaitCallback action, object arg)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, action, arg);
        }
        /// <summary>
        /// Blocks the worker thread until the action has run on the dispatcher at Background
        /// priority.
        /// </summary>
        public void Send(System.Threading.WaitCallback action, object arg)
        {
            Dispatcher.Invoke(DispatcherPriority.Background, action, arg);
        }

        /// <summary>
        /// 仕掛かり中の処理を中断するための処理。
        /// スレッド処理中に定期的に呼び出して、キャンセル要求がないか（CancelRequestプロパティ）をチェックする。
        /// </summary>
        public void ThrowCancel()
        {
            if (_CancelRequest)
                throw new OperationCanceledException();
        }
    }
}
