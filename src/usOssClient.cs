/*
 * Wraps an Aliyun OSS client to download one object into a local folder using a resumable,
 * multi-part transfer. It exposes the transfer ratio in progress, which other code polls. download
 * blocks until the transfer ends and reports the outcome as a bool instead of throwing.
 */
using Aliyun.OSS;
using Aliyun.OSS.Common;
using System;
using System.IO;
using UnityEngine;

public class usOssClient 
{
    public bool isexit=false;
    /// <summary>
    /// 下载到本地
    /// </summary>
    /// <param name="bucketName"></param>
    /// <param name="localFilePath"></param>
    /// <param name="objectName"></param>
    /// <returns></returns>
    public bool download(string bucketName, string localFilePath, string objectName,string titlename)
    {
        title = titlename;
        OssClient client = CreatClient();

        try
        {
            Debug.Log("bucket:" + bucketName + "-path:" + localFilePath + " object:" + objectName + "-title:" + title);
            //默认以object名字保存
            if (System.IO.File.Exists(localFilePath+objectName))
            {
                File.Delete(localFilePath + objectName);
            }
            //创建下载请求
            var request = new DownloadObjectRequest(bucketName, objectName, localFilePath  + objectName)
            {
                PartSize = 1 * 1024 * 1024,
                ParallelThreadCount = 3,
                CheckpointDir=localFilePath
                
             
            };
            // Raised from the transfer threads as bytes arrive; updater.Update reads the resulting
            // progress.
            request.StreamTransferProgress += streamProgressCallback;
            //开始下载
            client.ResumableDownloadObject(request);
            Debug.Log("Get object succeeded" + title);
            return true;
        }
        catch (OssException ex)
        {
            Debug.Log("Failed with error code: " + ex.ErrorCode + " Error info: " + ex.Message +
                "\nRequestID:" + ex.RequestId + "\tHostID:" + ex.HostId);
            return false;
        }
        catch (System.IO.IOException ex)
        {
            Debug.Log("Failed with error info: {0}" + ex.Message);
            return false;
        }
        catch (Exception ex)
        {
            Debug.Log("Failed with error info: {0}" + ex.Message);
            return false;
        }
    }
    /// <summary>
    /// 初始化
    /// </summary>
    /// <returns></returns>
    private OssClient CreatClient()
    {

        string endpoint = "http://" + "oss-cn-shanghai" + ".aliyuncs.com";
        string accessKeyId = "YOUR_ACCESS_KEY_ID";
        string accessKeySecret = "YOUR_ACCESS_KEY_SECRET";

        // 创建OssClient实例。
        var client = new OssClient(endpoint, accessKeyId, accessKeySecret, new ClientConfiguration
        {
            MaxErrorRetry = 3,
            ConnectionTimeout = 60 * 60 * 1000

        });
        return client;
    }
    public float progress = 0;
    public string title = "";
    private void streamProgressCallback(object sender, StreamTransferProgressArgs args)
    {
        // A fraction from 0 to 1; for example, 512 KB of 2 MB gives 0.25.
        progress = args.TransferredBytes*1f / args.TotalBytes;
    }
}
