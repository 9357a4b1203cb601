/*
 * Assigns each device code a seat number, stored as a string in a static dictionary and mirrored
 * in OnLineState.olsi, where seat n is element n-1. A seat counts as free when its equipmentNum is
 * empty. When a requested seat is taken, its occupant is moved to the first free seat, and each
 * assignment is sent with action 45.
 */
using System.Collections.Generic;

public class usCodeSaver
{
	private static Dictionary<string, string> findId = new Dictionary<string, string>();

	private static bool tryGetSeat(string id, out int seat)
	{
		// Valid seats run from 1 to olsi.Count; with four entries "4" passes while "0", "5" and
		// non-numbers fail.
		return int.TryParse(id, out seat) && seat >= 1 && seat <= OnLineState.olsi.Count;
	}

	public static string getId(string code, string id)
	{
		int seat;
		if (findId.ContainsKey(code))
		{
			string text = findId[code];
			// A known code moves only when a different, valid seat is requested; otherwise its
			// stored seat is returned unchanged.
			if (id != "" && text != id && tryGetSeat(id, out seat))
			{
				int oldSeat;
				if (tryGetSeat(text, out oldSeat))
				{
					OnLineState.olsi[oldSeat - 1].equipmentNum = "";
					OnLineState.olsi[oldSeat - 1].onLineState = false;
				}
				findId[code] = id;
				SocketMessage.loopsendMasterAction(45, seat, code, tihuan: true);
				string equipmentNum = OnLineState.olsi[seat - 1].equipmentNum;
				if (!string.IsNullOrEmpty(equipmentNum))
				{
					for (int i = 0; i < OnLineState.olsi.Count; i++)
					{
						if (string.IsNullOrEmpty(OnLineState.olsi[i].equipmentNum))
						{
							OnLineState.olsi[i].equipmentNum = equipmentNum;
							OnLineState.olsi[i].onLineState = true;
							findId[equipmentNum] = (i + 1).ToString();
							SocketMessage.loopsendMasterAction(45, i + 1, equipmentNum, tihuan: true);
							break;
						}
					}
				}
			}
			return findId[code];
		}
		// An unknown code asking for the literal unassigned value or an invalid seat takes the
		// first free seat, or gets "0" when none is free.
		if (id == "未分配" || !tryGetSeat(id, out seat))
		{
			for (int j = 0; j < OnLineState.olsi.Count; j++)
			{
				if (string.IsNullOrEmpty(OnLineState.olsi[j].equipmentNum))
				{
					findId.Add(code, (j + 1).ToString());
					SocketMessage.loopsendMasterAction(45, j + 1, code, tihuan: true);
					return (j + 1).ToString();
				}
			}
			return "0";
		}
		// A requested seat that is already taken has its occupant moved to the first free seat
		// before the new code is recorded.
		string occupantNum = OnLineState.olsi[seat - 1].equipmentNum;
		if (!string.IsNullOrEmpty(occupantNum))
		{
			for (int k = 0; k < OnLineState.olsi.Count; k++)
			{
				if (string.IsNullOrEmpty(OnLineState.olsi[k].equipmentNum))
				{
					OnLineState.olsi[k].equipmentNum = occupantNum;
					OnLineState.olsi[k].onLineState = true;
					findId[occupantNum] = (k + 1).ToString();
					SocketMessage.loopsendMasterAction(45, k + 1, occupantNum, tihuan: true);
					break;
				}
			}
		}
		findId.Add(code, id);
		SocketMessage.loopsendMasterAction(45, seat, code, tihuan: true);
		return id;
	}
}
