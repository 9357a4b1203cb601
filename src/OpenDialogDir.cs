using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Fields are marshalled in declaration order, so their order and types must not change.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
public class OpenDialogDir
{
     public IntPtr hwndOwner = IntPtr.Zero;//持有这个对话框的窗口句柄，可以为空
     public IntPtr pidlRoot = IntPtr.Zero;//初始文件夹位置的PIDL null 是桌面
     public string pszDisplayName;//返回选择的文件名 可以为空
     public string lpszTitle; //上面的树型视图的描述 可以为空
     public uint ulFlags = 0;//各种显示属性 例如BIF_NEWDIALOGSTYLE|BIF_EDITBOX
     public IntPtr lpfn = IntPtr.Zero; //当事件发生时接受通知的处理函数的地址
     public IntPtr lParam = IntPtr.Zero; //定义传递给回调函数的值
     public int iImage = 0; //返回被选定文件夹的图象索引
}
