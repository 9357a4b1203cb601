/*
 * Public entry point for queued file downloads. downLoadStart normalizes the suffix, makes sure
 * the target folder exists and hands the job to DownLoadQueue, which runs it on a worker thread.
 * The three getters report on the current job by reading static state that DownThread updates
 * while it writes, and they return a fixed message when DownLoadQueue.isDownLoad is false.
 */
using System;
using System.Net;

namespace wishTool.DownLoad
{
    public static class DownLoad
    {
        /// <summary>
        /// 临时目录
        /// </summary>
        private static string temporaryPath;
        /// <summary>
        /// 下载过程中文件后缀
        /// </summary>
        private static string temporarySuffix = ".wish";

        /// <summary>
        /// 标准下载方法
        /// 如果下载的文件名 已存在则选择替换原文件
        /// 如果下载的文件名 不存在则选择创建新文件
        /// </summary>
        /// <param name="downLoadURL">网页访问路径</param>
        /// <param name="installPath">文件安装路径</param>
        /// <param name="isReplacDuplicateFileName">是否替换文件名重复文件</param>
        /// <param name="fileName">文件名（不带后缀）</param>
        /// <param name="fileSuffix">文件后缀名（带.）</param>
        public static void downLoadStart(string downLoadURL,
            string installPath, bool isReplacDuplicateFileName,
            string fileName, string fileSuffix)
        {
            //设置支持下载的最大连接数量
            System.Net.ServicePointManager.DefaultConnectionLimit = 512;
            //临时目录转化为 安装文件目录
            temporaryPath = installPath;
            //临时目录的后缀
            temporarySuffix = ".wish";
            //判断是否存在下载文件后缀 如果不存在则添加
            if (!fileSuffix.Contains("."))
            {
                // A dot is added only when the suffix has none, so "zip" becomes ".zip" while
                // ".zip" or "tar.gz" pass unchanged.
                fileSuffix = "." + fileSuffix;
                Debuger.Debuger.Log("wishTool:" + fileSuffix);
            }
            //检查临时目录是否存在
            bool check = wishTool.FileControl.FileControl.checkFolder(temporaryPath);
            // temporaryPath was just set to installPath, so the partial .wish file and the
            // finished file share one folder, and this check and the next one test the same path.
            if (!check)
            {
                wishTool.FileControl.FileControl.createNewFolder(temporaryPath);
            }
            //检查安装目录是否存在
            check = wishTool.FileControl.FileControl.checkFolder(installPath);
            if (!check)
            {
                wishTool.FileControl.FileControl.createNewFolder(temporaryPath);
            }
            //添加文件到下载队列
            DownLoadQueue.addDownLoadQueue(downLoadURL, fileName, temporaryPath, installPath
                , temporarySuffix, fileSuffix, isReplacDuplicateFileName);
            // The call returns right after queuing; the transfer itself runs on a separate thread
            // started through the queue.
            Debuger.Debuger.Log("wishTool:" + fileName + " 已添加到下载队列");
        }
        /// <summary>
        /// 返回当前下载文件的下载进度
        /// </summary>
        /// <returns></returns>
        public static string getLocalDownLoadProgress()
        {
            if (DownLoadQueue.isDownLoad)
            {
                // Percentage text such as "25.00%", rewritten by the worker thread after each 2 KB
                // chunk.
                return DownThread.progress;
            }
            return "当前无文件在下载";
        }
        /// <summary>
        /// 返回当前下载文件大小
        /// </summary>
        /// <returns></returns>
        public static string getLocalDownLoadFileSize()
        {
            if (DownLoadQueue.isDownLoad)
            {
                //除以 1024f两次转化为MB单位
                string strFileSize = (DownThread.fileSize / 1024f / 1024f).ToString("f2") + "MB";
                // fileSize counts bytes, including any part kept from an earlier interrupted
                // attempt; for example 5242880 bytes gives 5242880 / 1024 / 1024 = "5.00MB".
                return strFileSize;
            }
            return "当前无文件在下载";
        }
        /// <summary>
        /// 返回当前下载文件的名称
        /// </summary>
        /// <returns></returns>
        public static string getLocalDownLoadFileName()
        {
            if (DownLoadQueue.isDownLoad)
            {
                return DownThread.localDownLoadFileName;
            }
            return "当前无文件在下载";
        }
    }
}
