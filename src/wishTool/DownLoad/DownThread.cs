/*
 * Downloads one file on a worker thread into a temporary file and, when the byte count matches,
 * renames it to its final suffix in the install folder. A temporary file left from an earlier run
 * is resumed with an HTTP range request, and the file is rewritten from the start when the server
 * does not answer 206 Partial Content. Progress, total size and current name live in static fields
 * shared with DownLoad's getters, and every exit path calls DownLoadQueue.readDownLoadQueue so the
 * next queued file starts.
 */
using System;
using System.Net;
using System.IO;
using wishTool.FileControl;

namespace wishTool.DownLoad
{
    class DownThread
    {

        /// <summary>
        /// Static like the two fields below: one value shared by every instance and overwritten by
        /// whichever download is running.
        /// </summary>
        internal static string localDownLoadFileName = "";
        /// <summary>
        /// 本地文件大小
        /// </summary>
        internal static long fileSize = 0;
        /// <summary>
        /// 本地文件下载进度
        /// </summary>
        internal static string progress = "暂无进度";

        private string temporaryFilePath;
        private string downLoadURL;
        private string temporaryFileName;
        /// <summary>
        /// 下载完成后需要去除的文件后缀
        /// </summary>
        private string fileSuffix;
        /// <summary>
        ///  下载过程中保存的本地文件后缀
        /// </summary>
        private string temporarySuffix;
        /// <summary>
        /// 临时目录
        /// </summary>
        private string temporaryPath;
        /// <summary>
        /// 安装目录
        /// </summary>
        private string installPath;
        /// <summary>
        /// 是否替换原文件名
        /// true表示替换 false表示不替换
        /// </summary>
        private bool isReplacDuplicateFileName;

        /// <summary>
        /// Holds the text of the last caught exception for this instance; it is set just before the
        /// exception is rethrown.
        /// </summary>
        internal string exception;

        /// <summary>
        /// Bytes already on disk when this attempt started; they are added to the response length
        /// so that size and progress cover the whole file.
        /// </summary>
        long lastFileDownLoadIndex;

        internal DownThread(string temporaryFileName, string temporaryFilePath,
            string downLoadURL, string fileSuffix,
            string temporarySuffix, string temporaryPath,
            string installPath, bool isReplacDuplicateFileName)
        {
            this.temporaryFileName = temporaryFileName;
            this.temporaryFilePath = temporaryFilePath;
            this.downLoadURL = downLoadURL;
            this.fileSuffix = fileSuffix;
            this.temporarySuffix = temporarySuffix;
            this.temporaryPath = temporaryPath;
            this.installPath = installPath;
            this.isReplacDuplicateFileName = isReplacDuplicateFileName;
        }

        /// <summary>
        /// 下载单个文件 此方法开启线程调用
        /// </summary>
        internal void downLoadFile()
        {
            //记录需下载文件偏移量
            long index = 0;
            //创建文件流对象
            System.IO.FileStream localFileStream;
            //判断是否存在此文件
            if (FileControl.FileControl.checkFile(temporaryFilePath))
            {
                //创建一个文件流对象 
                localFileStream = File.OpenWrite(temporaryFilePath);
                //记录当前文件大小（字节数，写入操作需要在文件末尾添加数据，所以此属性用于找到文件末尾）
                index = localFileStream.Length;
                //用于记录如果上一次下载没有下载完成 仍需继续下载文件的下载偏移量
                lastFileDownLoadIndex = localFileStream.Length;
                //定义文件流开始写入的位置（文件末尾）
                localFileStream.Seek(index, SeekOrigin.Current);
            }
            else
            {
                // No partial file exists, so the download starts from byte zero in a new file.
                localFileStream = new FileStream(temporaryFilePath, FileMode.Create);
                index = 0;
                //用于记录如果上一次下载没有下载完成 仍需继续下载文件的下载偏移量
                lastFileDownLoadIndex = 0;
            }
            // Stays null until a response arrives, so the catch block can tell whether there is a
            // network stream to close.
            System.IO.Stream netStream = null;
            //try块内记录异常
            try
            {
                //请求服务器
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(downLoadURL);
                //设置数据传输范围(如果index大于0则代表上次下载中断), 用此方法初始化文件流写入的起始位置
                if (index > 0)
                {
                    // Requests the bytes from index to the end; a 1000-byte partial file asks for
                    // byte 1000 onward.
                    httpWebRequest.AddRange(index);
                }
                //服务器忽略范围请求并返回完整文件时, 从头重新写入本地文件
                if (index > 0 && ((HttpWebResponse)httpWebRequest.GetResponse()).StatusCode != HttpStatusCode.PartialContent)
                {
                    // The body will be the whole file from byte zero, so the old partial data is
                    // discarded and the resume offset no longer applies.
                    localFileStream.SetLength(0);
                    lastFileDownLoadIndex = 0;
                }
                //获取请求返回的响应流对象, 用响应流读取数据
                netStream = httpWebRequest.GetResponse().GetResponseStream();
                //声明比特数组
                byte[] bytes = new byte[2048];
                //定义单次写入的比特数
                int b = 0;
                //指定一次性写入2k比特数据到比特流
                b = netStream.Read(bytes, 0, 2048);
                //获取当前下载文件大小 
                //此方法获取的是剩余下载文件的大小 
                //如果有上一次下载痕迹 则需加上上一次的文件大小信息 用以计算下载进度
                fileSize = httpWebRequest.GetResponse().ContentLength + lastFileDownLoadIndex;
                //更改线程名
                localDownLoadFileName = temporaryFileName;
                //开始下载 以2k为单位写入计算机磁盘
                while (b > 0)
                {
                    //开始写入字节比特流
                    localFileStream.Write(bytes, 0, b);
                    //读取每次写入比特流数据（2k为单位）
                    b = netStream.Read(bytes, 0, 2048);
                    //显示下载进度
                    progress = (localFileStream.Length / 1024f / 1024f / (fileSize / 1024f / 1024f) * 100).ToString("f2") + "%";
                }
                //获取文件完整路径
                string fillPath = temporaryFilePath.Substring(0, temporaryFilePath.LastIndexOf("."));
                // Swaps the temporary extension for the real one: "dir/game.wish" becomes
                // "dir/game" and then "dir/game.zip"; only the text after the last dot is removed.
                fillPath += fileSuffix;
                //将临时目录替换为安装目录
                fillPath = fillPath.Replace(temporaryPath, installPath);

                //检查本地文件是否存在 并且文件大小是否和 请求返回的网站文件大小一致
                if (FileControl.FileControl.checkFile(temporaryFilePath) &&
                    localFileStream.Length == httpWebRequest.GetResponse().ContentLength + lastFileDownLoadIndex)
                {
                    //关闭网络流连接
                    localFileStream.Close();
                    netStream.Close();
                    //如果将临时文件转换为指定后缀后, 检出文件已存在同名文件,并且当设置覆盖原文件时 替换原文件
                    bool ischeckFile = FileControl.FileControl.checkFile(fillPath);
                    // The target is cleared first, either by deleting the existing file or by
                    // choosing a numbered name through repeatFileName, because File.Move fails
                    // when the destination already exists.
                    if (ischeckFile)
                    {
                        if (isReplacDuplicateFileName)
                        {
                            //删除安装目录中的文件名重复文件
                            FileControl.FileControl.deleteFile(fillPath);
                        }
                        else
                        {
                            //获取文件名校验后的完整路径
                            fillPath = FileControl.FileControl.repeatFileName(fillPath);
                        }
                    }
                    //修改文件名
                    FileControl.FileControl.MoveFile(temporaryFilePath, fillPath);
                    //获取下载文件名
                    string fileNameStr = fillPath.Substring(fillPath.LastIndexOf("/") + 1, fillPath.LastIndexOf(".") - fillPath.LastIndexOf("/") - 1);
                    // The logged name is the text between the last slash and the last dot of the
                    // final path.
                    Debuger.Debuger.Log("wishTool: " + fileNameStr + " 下载完成");
                    //从队列中取出下一个下载文件
                    DownLoadQueue.readDownLoadQueue();
                }
                else
                {
                    //文件大小不一致 关闭文件流和网络流 继续下载队列中的下一个文件
                    localFileStream.Close();
                    // The temporary file is left in place, so a later request for the same name
                    // resumes from its current length.
                    netStream.Close();
                    DownLoadQueue.readDownLoadQueue();
                }

            }
            catch (Exception e)
            {

                exception = e.ToString();
                //关闭文件流和网络流 继续下载队列中的下一个文件
                localFileStream.Close();
                if (netStream != null)
                {
                    netStream.Close();
                }
                DownLoadQueue.readDownLoadQueue();
                // By the time the exception leaves this thread method, the next queued file has
                // already been started.
                throw;
            }

        }



    }
}
