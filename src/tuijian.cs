/*
 * Drives a recommendation panel: choosing a course entry fills in the title, description and
 * picture, then lists related entries from jsonList.data that share its type or a tag. select
 * replaces both the details and the list, while select1, reached from a list row's confirm button,
 * updates only the details and the row highlight. currentJson holds the selection shared by every
 * method. usController.holdapp is set to the selected package name, or back to a fixed default
 * package string whenever the selection is cleared. Pictures load through a coroutine and are
 * shown only when the request succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using static usLoadkejian;
using UnityEngine;
using UnityEngine.UI;

public class tuijian : MonoBehaviour
{
	public delegate void callback(object a);

	public GameObject listitem;

	/// <summary>
	/// Assigned in Awake, so it stays null until an instance has woken, and the last instance to
	/// wake replaces any earlier one.
	/// </summary>
	public static tuijian GetTuijian;

	public GameObject you;

	public GameObject wu;

	public GameObject bar;

	public Text jianjie;

	public Text info;

	public RawImage image;

	public Text title;

	/// <summary>
	/// Starts false; setFullScreen flips it and toggleshow copies it onto a target's active state.
	/// </summary>
	private bool isMirrorFullScreen;

	public int index;

	public json currentJson;

	public Toggle devlist;

	public GameObject playTool;

	private List<GameObject> tuijianobjs = new List<GameObject>();

	/// <summary>
	/// Holds the list last built by select, which closeCourse rebuilds with index -1 so that no row
	/// is highlighted unless an entry has id -1.
	/// </summary>
	private List<json> ls = new List<json>();

	private void Awake()
	{
		tuijian.GetTuijian = this;
	}

	public void getAllList(bool b)
	{
		// Opening builds the full list only when nothing is selected; closing just clears the
		// title.
		if (b)
		{
			if (currentJson == null)
			{
				select(null);
			}
		}
		else
		{
			title.text = "";
		}
	}

	public void setFullScreen()
	{
		isMirrorFullScreen = !isMirrorFullScreen;
	}

	public void toggleshow(GameObject go)
	{
		Debug.Log(isMirrorFullScreen);
		go.SetActive(isMirrorFullScreen);
	}

	public void closeCourse()
	{
		upateCourseList(ls, -1);
	}

	public void closeCourseState()
	{
		playTool.SetActive(value: false);
		title.text = "";
		currentJson = null;
		usController.isPause = false;
		usController.holdapp = "com.picovrtob.vrlauncher";
	}

	public void selectCourse()
	{
		if (currentJson != null)
		{
			devlist.isOn = true;
			usController.isfree = true;
			usController.uscontroller.setMode();
			select(currentJson);
		}
	}

	public void clearSelectCourse()
	{
		currentJson = null;
	}

	public void select(json data)
	{
		// Stays 0 when data is null, so any entry with id 0 would still be highlighted.
		int num = 0;
		if (data == null)
		{
			wu.SetActive(value: true);
			you.SetActive(value: false);
			bar.transform.Find("toubut").Find("kebut").gameObject.SetActive(value: false);
			title.text = "";
			usController.holdapp = "com.picovrtob.vrlauncher";
			// An empty type with null tags matches nothing in getTuijianList, so it falls back to
			// every entry not of the excluded type.
			ls = getTuijianList("", null);
			currentJson = null;
		}
		else
		{
			currentJson = data;
			num = data.id;
			title.text = data.name;
			you.SetActive(value: true);
			wu.SetActive(value: false);
			bar.transform.Find("toubut").Find("kebut").gameObject.SetActive(value: true);
			usController.holdapp = data.packageName;
			jianjie.text = data.name;
			info.text = data.describe.Replace("<p>", "").Replace("</p>", "");
			// The picture path is reduced to a file name with '*' replaced by '_', for example
			// "a/b*c.png" becomes "b_c.png", matching the path each list row is given.
			load(Path.GetFileName(data.pic).Replace("*", "_"));
			ls = getTuijianList(data.type, data.tags);
			Resources.UnloadUnusedAssets();
			GC.Collect();
		}
		upateCourseList(ls, num);
	}

	public void select1(json data)
	{
		int num = 0;
		if (data == null)
		{
			wu.SetActive(value: true);
			you.SetActive(value: false);
			bar.transform.Find("toubut").Find("kebut").gameObject.SetActive(value: false);
			usController.holdapp = "com.picovrtob.vrlauncher";
			currentJson = null;
		}
		else
		{
			// Choosing the entry with the already selected package returns at once, leaving
			// details and highlight as they are.
			if (currentJson != null && currentJson.packageName == data.packageName)
			{
				return;
			}
			currentJson = data;
			num = data.id;
			title.text = data.name;
			you.SetActive(value: true);
			wu.SetActive(value: false);
			bar.transform.Find("toubut").Find("kebut").gameObject.SetActive(value: true);
			usController.holdapp = data.packageName;
			jianjie.text = data.name;
			info.text = data.describe.Replace("<p>", "").Replace("</p>", "");
			load(Path.GetFileName(data.pic).Replace("*", "_"));
			Resources.UnloadUnusedAssets();
			GC.Collect();
		}
		// Highlights the row whose index equals the new id with its bg1 child and brighter text,
		// and dims all others.
		foreach (GameObject tuijianobj in tuijianobjs)
		{
			if (tuijianobj.GetComponent<PlayListItem>().index == num)
			{
				tuijianobj.transform.Find("bg1").gameObject.SetActive(value: true);
				tuijianobj.GetComponentInChildren<Text>().color = new Color(1f, 1f, 1f, 0.8f);
			}
			else
			{
				tuijianobj.transform.Find("bg1").gameObject.SetActive(value: false);
				tuijianobj.GetComponentInChildren<Text>().color = new Color(1f, 1f, 1f, 0.4f);
			}
		}
	}

	private void upateCourseList(List<json> ls, int index)
	{
		foreach (GameObject tuijianobj in tuijianobjs)
		{
			// DestroyImmediate removes the old rows before new clones are added under the same
			// parent.
			UnityEngine.Object.DestroyImmediate(tuijianobj);
		}
		tuijianobjs.Clear();
		Resources.UnloadUnusedAssets();
		GC.Collect();
		foreach (json it in ls)
		{
			// Each row is a clone of the listitem template and is placed beside it, so the
			// template must stay in the hierarchy.
			GameObject go = UnityEngine.Object.Instantiate(listitem, listitem.transform.parent);
			go.SetActive(value: true);
			go.name = it.name;
			go.GetComponent<PlayListItem>().path = Path.GetFileName(it.pic).Replace("*", "_");
			go.GetComponent<PlayListItem>().Name = it.name;
			go.GetComponent<PlayListItem>().packageName = it.packageName;
			go.GetComponent<PlayListItem>().index = it.id;
			go.GetComponent<PlayListItem>().setVideoName();
			go.GetComponent<PlayListItem>().titletype = it.type;
			if (it.id == index)
			{
				// The row of the selected entry is moved to the top of the list.
				go.transform.SetAsFirstSibling();
				go.transform.Find("bg1").gameObject.SetActive(value: true);
				go.GetComponentInChildren<Text>().color = new Color(1f, 1f, 1f, 0.8f);
			}
			else
			{
				go.transform.Find("bg1").gameObject.SetActive(value: false);
				go.GetComponentInChildren<Text>().color = new Color(1f, 1f, 1f, 0.4f);
			}
			// A click on any row other than the current selection closes every row's pop dialog
			// and opens this row's, so only one is open at a time; its ok button then commits the
			// choice through select1.
			go.GetComponent<Button>().onClick.AddListener(delegate
			{
				if (currentJson == null || it.id != currentJson.id)
				{
					UpdateSelect();
					go.transform.Find("pop").gameObject.SetActive(value: true);
				}
			});
			go.transform.Find("pop").transform.Find("ok").GetComponent<Button>()
				.onClick.AddListener(delegate
				{
					select1(it);
				});
			tuijianobjs.Add(go);
		}
	}

	public void UpdateSelect()
	{
		foreach (GameObject tuijianobj in tuijianobjs)
		{
			tuijianobj.transform.Find("pop").gameObject.SetActive(value: false);
		}
	}

	private List<json> getTuijianList(string type, List<Tag> tags)
	{
		List<json> list = new List<json>();
		foreach (json datum in jsonList.data)
		{
			// Entries whose type equals the excluded type string are never listed.
			if (!(datum.type == "其他"))
			{
				// A matching type adds the entry directly, and tags are compared only when the
				// types differ or type is empty.
				if (type != "" && datum.type == type)
				{
					list.Add(datum);
				}
				else if (datum.tags.Count > 0)
				{
					foreach (Tag tag in datum.tags)
					{
						if (tags != null && tags.Exists(t => t.title == tag.title))
						{
							list.Add(datum);
							break;
						}
					}
				}
			}
		}
		// When nothing matched, every entry not of the excluded type is listed instead.
		if (list.Count == 0)
		{
			foreach (json datum in jsonList.data)
			{
				if (!(datum.type == "其他") && !list.Contains(datum))
				{
					list.Add(datum);
				}
			}
		}
		return list;
	}

	public void stop()
	{
		title.text = "";
		currentJson = null;
		usController.isPause = false;
		usController.holdapp = "com.picovrtob.vrlauncher";
		SocketMessage.loopsendMasterAction(56, 0, "", tihuan: true);
	}

	public void load(string path)
	{
		StartCoroutine(loadwww(getSourcePath() + "/" + path, delegate(object obj)
		{
			if (obj != null)
			{
				image.texture = (obj as WWW).texture;
				image.gameObject.SetActive(value: true);
			}
			else
			{
				// The image is hidden on failure and shown again by a later successful load.
				image.gameObject.SetActive(value: false);
			}
		}));
	}

	private IEnumerator loadwww(string path, callback call)
	{
		WWW www = new WWW(path);
		yield return www;
		// The callback gets the WWW only on success and null otherwise, and runs before Dispose,
		// so the texture is read while the request is still alive.
		if (www.isDone && string.IsNullOrEmpty(www.error))
		{
			call(www);
		}
		else
		{
			call(null);
		}
		www.Dispose();
	}
}
