/*
 * Declares UI references, lists of label, step and sub-item objects, an index that starts at -1,
 * and current-selection slots for a step list. The class has no methods, so nothing in it reads or
 * writes these fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Dataset : MonoBehaviour
{
    public Text desc;
    public Toggle stepitem;
    public Toggle label;
    public AudioSource soundplayer;
    List<GameObject> labelobj = new List<GameObject>();
    List<Toggle> stepitems = new List<Toggle>();
    int cindex = -1;
    public Text textobj;
    public GameObject subitem;
    public delegate void callback(object a);
    List<GameObject> subobj = new List<GameObject>();
    public GameObject pausebut;
    public GameObject menuPageObj;
    public GameObject liuchengUI;
    public GameObject retrunmenu;
    public int id;
    private string Msgname;
    GameObject curSelectItem;
    GameObject curSelectItemTemp;

}
