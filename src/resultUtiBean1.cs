/*
 * Holds one parsed server reply: a result code, message, success flag, a list of usLoadkejian.json
 * items and an array of usLoadkejian.Type entries, filled by field name from JSON text.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

[Serializable]
    public class resultUtiBean1
    {
        /// <summary>
        /// 结果码
        /// </summary>
        public String code;
        /// <summary>
        /// 消息
        /// </summary>
        public String msg;
        /// <summary>
        /// 报文数据
        /// </summary>
        public List<usLoadkejian.json> data;
        /// <summary>
        /// 是否成功
        /// </summary>
        public Boolean success;

	    public usLoadkejian.Type[] type;

        public static resultUtiBean1 CreateResultUtiBean1(string text)
        {
            // Malformed text is logged together with the raw input and yields null, so callers
            // must check for null.
            try
            {
                return JsonUtility.FromJson<resultUtiBean1>(text);
            }
            catch (Exception)
            {
                Debug.Log("解析失败");
                Debug.Log(text);
            }
            return null;
        }
	
}
