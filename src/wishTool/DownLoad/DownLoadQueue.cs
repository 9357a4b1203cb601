/*
 * Runs downloads one after another. DownLoadInfo captures one request, and addDownLoadQueue stores
 * it in a shared FIFO queue, starting processing only when no chain is already running. Each
 * finished, incomplete or failed DownThread calls readDownLoadQueue again to take the next item,
 * so that chain is what moves the queue forward, with a new worker thread per file. isDownLoad and
 * isfirstQueueFile mark whether a chain is active.
 */
using System.Collections;
using System.Threading;
using wishTool.FileControl;
using wishTool.Debuger;

namespace wishTool.DownLoad
{
    /// <summary>
    /// Plain value holder for the arguments of one queued download, kept until the queue passes
    /// them to downLoadFile.
    /// </summary>
    class DownLoadInfo
    {
        /// <summary>
        /// 下载地址
        /// </summary>
        public string downLoadURL { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string fileName { get; set; }
        /// <summary>
        /// 临时目录
        /// </summary>
        public string temporaryPath { get; set; }
        /// <summary>
        /// 安装目录
        /// </summary>
        public string installPath { get; set; }
        /// <summary>
        /// 临时后缀
        /// </summary>
        public string temporarySuffix { get; set; }
        /// <summary>
        /// 文件后缀
        /// </summary>
        public string fileSuffix { get; set; }
        /// <summary>
        /// 是否替换原文件名
        /// true表示替换 false表示不替换
        /// </summary>
        public bool isReplacDuplicateFileName { get; set; }
    }

    static class DownLoadQueue
    {
        /// <summary>
        /// 是否有文件正在下载
        /// </summary>
        public static bool isDownLoad = false;
        /// <summary>
        /// 存放多个下载大文件地址及数据，使用enqueue（任务完成）dequeue（任务完成且要使用）方法从队列中移出
        /// </summary>
        public static Queue downLoadQueue = new Queue();
        /// <summary>
        /// 记录下载队列首次使用标识 第二次使用时不进入判断语句
        /// </summary>
        private static bool isfirstQueueFile = true;
        /// <summary>
        /// 创建下载线程(不能使用内置线程,此线程工作时显示真实进度且不阻碍unity线程)
        /// </summary>
        private static Thread thread;
        /// <summary>
        /// 添加任务到 下载队列
        /// </summary>
        /// <param name="downLoadURL">下载地址</param>
        /// <param name="fileName">文件名</param>
        /// <param name="temporaryPath">临时目录</param>
        /// <param name="installPath">安装目录</param>
        /// <param name="temporarySuffix">临时后缀</param>
        /// <param name="fileSuffix">文件后缀</param>
        /// <param name="isReplacDuplicateFileName">是否替换原文件名</param>
        public static void addDownLoadQueue(string downLoadURL, string fileName,
            string temporaryPath, string installPath,
            string temporarySuffix, string fileSuffix, bool isReplacDuplicateFileName)
        {
            DownLoadInfo downLoadInfo = new DownLoadInfo();
            downLoadInfo.downLoadURL = downLoadURL;
            downLoadInfo.fileName = fileName;
            downLoadInfo.temporaryPath = temporaryPath;
            downLoadInfo.installPath = installPath;
            downLoadInfo.temporarySuffix = temporarySuffix;
            downLoadInfo.fileSuffix = fileSuffix;
            downLoadInfo.isReplacDuplicateFileName = isReplacDuplicateFileName;
            downLoadQueue.Enqueue(downLoadInfo);
            // True only before the first add and again after the queue has drained; later adds
            // just enqueue, because the running chain will reach them when the current file ends.
            if (isfirstQueueFile)
            {
                readDownLoadQueue();
                isfirstQueueFile = false;
            }
        }
        /// <summary>
        /// 读取 添加到下载队列中的文件 并开始下载
        /// 会判断下载队列中是否有内容
        /// 如果有则开始下载 如果没有则输出日志并结束
        /// </summary>
        public static void readDownLoadQueue()
        {
            //判断当前队列是否为空
            if (downLoadQueue.Count > 0)
            {
                // Stays true until a call finds the queue empty, so the status getters in DownLoad
                // keep reporting across consecutive files.
                isDownLoad = true;
                DownLoadInfo downLoadInfo = (DownLoadInfo)downLoadQueue.Dequeue();
                downLoadFile(
                    downLoadInfo.downLoadURL,
                    downLoadInfo.fileName,
                    downLoadInfo.temporaryPath,
                    downLoadInfo.installPath,
                    downLoadInfo.temporarySuffix,
                    downLoadInfo.fileSuffix,
                    downLoadInfo.isReplacDuplicateFileName
                    );
            }
            else
            {
                isDownLoad = false;
                Debuger.Debuger.Log("wishTool: 下载队列为空");
                // Resetting the flag lets the next addDownLoadQueue call restart processing.
                isfirstQueueFile = true;
            }
        }

        /// <summary>
        /// 使用线程开始下载单文件
        /// </summary>
        public static void downLoadFile(string downLoadURL, string fileName,
            string temporaryPath, string installPath, string temporarySuffix, string fileSuffix, bool isReplacDuplicateFileName)
        {
            // The temporary name is fileName plus temporarySuffix, for example "game" with ".wish"
            // gives "game.wish" under temporaryPath; DownThread later swaps that suffix for
            // fileSuffix.
            DownThread downThread = new DownThread(fileName + temporarySuffix,
                temporaryPath + "/" + fileName + temporarySuffix,
                downLoadURL, fileSuffix, temporarySuffix, temporaryPath, installPath, isReplacDuplicateFileName);
            // Each file gets its own thread running the DownThread instance method; the static
            // field holds only the most recent thread.
            thread = new Thread(downThread.downLoadFile);
            thread.Start();
            Debuger.Debuger.Log("wishTool: 开始下载 " + fileName);
        }
    }
}
