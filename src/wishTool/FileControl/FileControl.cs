/*
 * Static helpers over System.IO for folders, files and text content; the download code uses them
 * to prepare folders, test for and move temporary files and pick names that do not clash. The
 * check methods wrap Directory.Exists and File.Exists. The create, move and delete methods test
 * for existence first, so an existing folder or a missing source makes them do nothing. Paths are
 * split on '/' only, and the listing methods join the given path and each name with '/'.
 */
using System;
using System.Collections.Generic;

namespace wishTool.FileControl
{
    public static class FileControl
    {
        public static void checkFolderAndCreate(string path)
        {
            if (!checkFolder(path))
            {
                createNewFolder(path);
            }
        }
        public static bool checkFolder(string path)
        {
            try
            {
                if (System.IO.Directory.Exists(path))
                {
                    return true;
                }
                return false;
            }
            catch (System.Exception)
            {

                throw;
            }
        }
        public static void createNewFolder(string path)
        {
            try
            {
                if (!checkFolder(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        public static bool checkFile(string fileName)
        {
            try
            {
                if (System.IO.File.Exists(fileName))
                {
                    return true;
                }
                return false;
            }
            catch (System.Exception)
            {

                throw;
            }
        }
        public static void MoveFile(string nowThePath, string futureThePath)
        {
            try
            {
                if (checkFile(nowThePath))
                {
                    // File.Move does not overwrite, so callers must clear or rename the
                    // destination first, as DownThread does.
                    System.IO.File.Move(nowThePath, futureThePath);

                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        public static void deleteFile(string filePath)
        {
            try
            {
                if (checkFile(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
            }
            catch (System.Exception)
            {
                throw;

            }
        }
        /// <summary>
        /// Returns the first free numbered variant of filePath: for "dir/a.txt" it tries
        /// "dir/a(1).txt", then "dir/a(2).txt" and so on until File.Exists is false. Numbering
        /// starts at 1 even when the original name is free, and the path must contain a dot after
        /// its last slash.
        /// </summary>
        public static string repeatFileName(string filePath)
        {
            string folderPath, fileName, fileFormat, addNumberStr;
            string fillPath;
            int addNumber = 1;
            folderPath = filePath.Substring(0, filePath.LastIndexOf("/") + 1);
            fileName = filePath.Substring(filePath.LastIndexOf("/") + 1, filePath.LastIndexOf(".") - filePath.LastIndexOf("/") - 1);
            fileFormat = filePath.Substring(filePath.LastIndexOf("."), filePath.Length - filePath.LastIndexOf("."));
            do
            {
                addNumberStr = "(" + addNumber + ")";
                addNumber++;
            } while (checkFile(folderPath + fileName + addNumberStr + fileFormat));
            fillPath = folderPath + fileName + addNumberStr + fileFormat;
            return fillPath;
        }
        public static List<string> getPathAllFolderPath(string path)
        {
            List<string> pathList = new List<string>();
            System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(path);
            System.IO.DirectoryInfo[] directoryInfos = directoryInfo.GetDirectories();
            for (int i = 0; i < directoryInfos.Length; i++)
            {
                // The slash is appended at most once, and only when at least one subfolder exists;
                // an empty folder returns an empty list.
                if (!path.Substring(path.Length - 1, 1).Equals("/"))
                {
                    path += "/";
                }
                pathList.Add(path + directoryInfos[i].Name);
            }
            return pathList;
        }
        public static List<string> getPathAllFolderName(string path)
        {
            List<string> pathList = new List<string>();
            System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(path);
            System.IO.DirectoryInfo[] directoryInfos = directoryInfo.GetDirectories();
            for (int i = 0; i < directoryInfos.Length; i++)
            {
                // Only the bare subfolder names are returned, without the parent path.
                pathList.Add(directoryInfos[i].Name);
            }
            return pathList;
        }
        public static List<string> getPathAllFilePath(string path, string specifiedFormat)
        {
            List<string> pathList = new List<string>();
            System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(path);
            System.IO.FileInfo[] fileInfos = directoryInfo.GetFiles();
            for (int i = 0; i < fileInfos.Length; i++)
            {
                if (!path.Substring(path.Length - 1, 1).Equals("/"))
                {
                    path += "/";
                }
                // "*" keeps every file. Any other format gains a leading dot if it lacks one, so
                // "txt" and ".txt" both match files whose Extension is ".txt"; Equals compares
                // ordinally, so ".TXT" files are not matched.
                if (!specifiedFormat.Contains(".") && !specifiedFormat.Equals("*"))
                {
                    specifiedFormat = "." + specifiedFormat;
                }
                if (specifiedFormat.Equals("*"))
                {
                    pathList.Add(path + fileInfos[i].Name);
                }
                else
                {
                    if (specifiedFormat.Equals(fileInfos[i].Extension))
                    {
                        pathList.Add(path + fileInfos[i].Name);
                    }
                }
            }
            return pathList;
        }
        public static List<string> getPathAllFileName(string path, string specifiedFormat, bool isSuffix)
        {
            List<string> nameList = new List<string>();
            System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(path);
            System.IO.FileInfo[] fileInfos = directoryInfo.GetFiles();
            for (int i = 0; i < fileInfos.Length; i++)
            {
                if (!specifiedFormat.Contains(".") && !specifiedFormat.Equals("*"))
                {
                    specifiedFormat = "." + specifiedFormat;
                }
                if (specifiedFormat.Equals("*"))
                {
                    if (isSuffix)
                    {
                        nameList.Add(fileInfos[i].Name);
                    }
                    else
                    {
                        // Without the suffix, the "*" branch uses Path.GetFileNameWithoutExtension
                        // while the filtered branch cuts at the last dot; both drop only the final
                        // extension, so "a.b.txt" gives "a.b".
                        nameList.Add(System.IO.Path.GetFileNameWithoutExtension(fileInfos[i].Name));
                    }
                }
                else
                {
                    if (specifiedFormat.Equals(fileInfos[i].Extension))
                    {
                        if (isSuffix)
                        {
                            nameList.Add(fileInfos[i].Name);
                        }
                        else
                        {
                            nameList.Add(fileInfos[i].Name.Substring(0, fileInfos[i].Name.LastIndexOf(".")));
                        }
                    }
                }
            }
            return nameList;
        }
        public static string getFileContent(string filePath)
        {
            if (checkFile(filePath))
            {
                System.IO.StreamReader fileStream = new System.IO.StreamReader(filePath, System.Text.Encoding.UTF8);
                string content = fileStream.ReadToEnd();
                fileStream.Close();
                return content;
            }
            // A missing file is reported through Debuger and yields an empty string, so callers
            // cannot tell it apart from an empty file.
            wishTool.Debuger.Debuger.LogError("读取的文件不存在");
            return "";
        }
        public static void setFileContent(string filePath, string fileContent, bool isAppend)
        {
            // isAppend true adds to the end of an existing file and false replaces its contents;
            // StreamWriter creates a missing file but not its folder.
            System.IO.StreamWriter fileStream = new System.IO.StreamWriter(filePath, isAppend, System.Text.Encoding.UTF8);
            fileStream.Write(fileContent);
            fileStream.Close();

        }
    }
}
