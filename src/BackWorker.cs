/*
 * Runs a caller-supplied work delegate on a BackgroundWorker, with pause, resume and cancel driven
 * by one shared ManualResetEvent. The constructor stores the handlers and packs the caller's
 * argument together with that event into a BackWorkerArguments value. Start passes that value to
 * RunWorkerAsync, so the work method can reach the event. Pause toggles the event between reset
 * and set, and Cancel sets it before requesting cancellation so that any pause is released first.
 * Each Start builds a fresh BackgroundWorker, so ReportProgress must only be called after Start
 * has run.
 */
using System;
using System.ComponentModel;
using System.Threading;


namespace Communication
{
	public partial class BackWorker
    {
		/// <summary>
		/// Set by Cancel and never cleared, so it stays true even if Start is called again later.
		/// </summary>
		private bool _isCanceled = false;
        /// <summary>
        /// Flipped on every Pause call; true means the event was last reset.
        /// </summary>
        private bool _isPaused = false;

        private DoWorkHandler doWorkHandler;
        private ProgressChangedHandler progressChangedHandler;
        private RunWorkerCompletedEventHandler runWorkerCompletedEventHandler;

        private BackWorkerArguments workerArgs;
        private BackgroundWorker worker;

        /// <summary>
        /// Created signalled, so the work runs freely until Pause resets the event; the same
        /// instance is handed to the work method through workerArgs.
        /// </summary>
        private ManualResetEvent manualReset;

        public BackWorker()
            : this(null, null, null, null)
        { }


        /// <summary>
        /// Any handler may be null; Start subscribes only the non-null ones.
        /// </summary>
        public BackWorker(object args, DoWorkHandler doWork,
            ProgressChangedHandler progressChanged, 
            RunWorkerCompletedEventHandler runWorkerCompletedEventHandler)
        {
            workerArgs = new BackWorkerArguments();
            manualReset = new ManualResetEvent(true);

            doWorkHandler = doWork;
            progressChangedHandler = progressChanged;
            this.runWorkerCompletedEventHandler = runWorkerCompletedEventHandler;

            workerArgs.Args = args;
            workerArgs.ManualReset = manualReset;
        }

        /// <summary>
        /// 报告进度
        /// </summary>
        /// <param name="progress">进度值</param>
        public void ReportProgress(int progress, object userData)
        {
            // worker is assigned only in Start, so this needs Start to have run first.
            worker.ReportProgress(progress, userData);
        }

        /// <summary>
        /// 参数
        /// </summary>
        public object Arguments
        {
            get
            {
                return workerArgs.Args;
            }

            set
            {
                // workerArgs is a struct field, so this updates the stored copy in place; Start
                // hands a boxed copy to RunWorkerAsync, so a change made after Start does not
                // reach running work.
                workerArgs.Args = value;
            }
        }

        /// <summary>
        /// 信号
        /// </summary>
        public ManualResetEvent ManualReset
        {
            get
            {
                return manualReset;
            }
        }

        /// <summary>
        /// 是否取消
        /// </summary>
        public bool IsCanceled
        {
            get { return _isCanceled; }
        }

        /// <summary>
        /// 是否暂停
        /// </summary>
        public bool IsPaused
        {
            get { return _isPaused; }
        }

        /// <summary>
        /// 启动线程,工作开始
        /// </summary>
        public void Start()
        {
            // Clears any pause left over from an earlier run, so the new worker starts unblocked.
            manualReset.Set();

            // A new worker each time, so handlers are never subscribed twice to the same instance.
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            if (doWorkHandler != null)
            {
                worker.DoWork += new DoWorkEventHandler(doWorkHandler);
            }

            if (progressChangedHandler != null)
            {
                worker.ProgressChanged += new ProgressChangedEventHandler(progressChangedHandler);
            }

            if (runWorkerCompletedEventHandler != null)
            {
                worker.RunWorkerCompleted += runWorkerCompletedEventHandler;
            }

            // The struct is boxed here, so the work method receives it as DoWorkEventArgs.Argument
            // and gets a copy whose event reference is still the shared instance.
            worker.RunWorkerAsync(workerArgs);

        }

        /// <summary>
        /// 终止线程,工作结束
        /// </summary>
        public void Cancel()
        {
            if (worker != null && worker.IsBusy == true)
            {
                manualReset.Set(); //此处如不处理，如线程为暂停状态线程上下文异常

                worker.CancelAsync(); //设置BackgroundWorker是否被取消
            }
            // Recorded even when no worker is running.
            _isCanceled = true;
        }

        /// <summary>
        /// 暂停线程
        /// </summary>
        public void Pause()
        {
            // Toggles: the first call resets the event (paused), the second sets it again
            // (resumed), the third pauses again.
            if (_isPaused == true)
            {
                manualReset.Set();
            }
            else
            {
                manualReset.Reset();
            }
            _isPaused = !_isPaused;
        }
    }


    /// <summary>
    /// Carries the pause event alongside the caller's own argument into the work method.
    /// </summary>
    public struct BackWorkerArguments
    {
		public ManualResetEvent ManualReset;
		public Object Args;
    }

    // 进度值
    public struct ProgressInfo
    {
        public long numerator;          // 分子
        public long denominator;    // 分母
        public int index;          // 已处理条数
        public int num;          // 每次的进度数
    }

    /// <summary>
    /// 后台工作
    /// </summary>
    public delegate void DoWorkHandler(object sender, DoWorkEventArgs e);

    /// <summary>
    /// 进度改变
    /// </summary>
    public delegate void ProgressChangedHandler(object sender, ProgressChangedEventArgs e);

    /// <summary>
    /// 进度通知
    /// </summary>
    public delegate void SetProgress(ProgressInfo info);

    /// <summary>
    /// 写文件
    /// </summary>
    public delegate void WriteFile(byte[] data);

    /// <summary>
    /// 读文件，返回读取的字节数（0为结束）
    /// </summary>
    public delegate int ReadFile(byte[] data);

    /// <summary>
    /// 是否取消
    /// </summary>
    public delegate bool WorkCancel();

    /// <summary>
    /// 暂停
    /// </summary>
    public delegate void WorkPause();
}
