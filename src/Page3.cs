/*
 * Runs one shooting round on a UI page. Initialize resets the targets, camera, scores and timer,
 * then subscribes GameStart to the dialog's start event; GameStart restarts the stopwatch and,
 * when Define.selectedTarget is 0, a countdown coroutine. Each shot goes through OnClickEvent,
 * which finds what was hit, places a bullet mark, scores the ring and feeds the closeup, score
 * popup and shot grid. In that mode CheckClear ends the round at ten shots by raising
 * Define.bStopTimer, which the coroutine reads to freeze the clock. Update copies the counters
 * into text each frame and polls Define flags for retry and target moves, and Release destroys
 * every bullet and hides the page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Page3 : MonoBehaviour
{
	/// <summary>
	/// Receives the whole seconds left when the countdown is frozen by Define.bStopTimer.
	/// </summary>
	int m_iTime;
	int Min;
	const int m_iTargetRect_Length = 2;

	/// <summary>
	/// Seconds left on the countdown: 500 when selectedTarget is 0, otherwise 15, reduced by
	/// Time.deltaTime each frame while StartTimer runs.
	/// </summary>
	float m_fTimer;

	/// <summary>
	/// Shots fired this round, counting misses; the first shot is 1, so shotcount - 1 is that
	/// shot's slot in txt0_score.
	/// </summary>
	int shotcount;

	[SerializeField] private Camera UICamera;
	[SerializeField] private GameObject Charactor;
	[SerializeField] private GameObject TargetAll;
	[SerializeField] private GameObject Target0;
	[SerializeField] private GameObject Target1;
	private GameObject Target;

	[SerializeField] private Text txt_shotcount;
	[SerializeField] private Text txt_totalscore;
	[SerializeField] private Text txt_score;

	public GameObject centerObj;
	public GameObject timerIMG;

	[SerializeField] private Text[] txt0_score;
	[SerializeField] private Text[] txt1_score;

	[SerializeField] private GameObject Img_Scoreboard0;
	[SerializeField] private GameObject Img_Scoreboard1;

	/// <summary>
	/// Score of the latest shot; a miss or non-target hit leaves it 0 because OnClickEvent clears
	/// it before resolving the hit.
	/// </summary>
	float _score;
	float totalscore;

	[SerializeField] private GameObject Background;
	public CameraMoving camMove;

	[SerializeField] private Text[] Text_Timer;

	/// <summary>
	/// Set while no target has been hit this round; the first hit clears it and stops the
	/// stopwatch.
	/// </summary>
	bool b_firstHit = true;
	/// <summary>
	/// Restarted in GameStart and stopped at the first target hit or in Release, so it measures the
	/// time from the start signal to the first hit.
	/// </summary>
	System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

	#region Матчмейкинг
	[Header("Matchmaking UI")]
	[SerializeField] GameObject matchmakingOverlay;
	[SerializeField] Text matchmakingStatusText;

	[SerializeField] private ObjSizePosController scoreboard;
	[SerializeField] private ObjSizePosController closeupTarget;
	[SerializeField] private ObjSizePosController mask;

	public void Initialize()
	{
		TargetConstraintsNone();
		camMove.ResetPos();
		Score_Time_Clear();
		EventSub();
		this.gameObject.SetActive(true);
		this.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		// The target is chosen and both targets are hidden before TargetSet positions them.
		TargetActive();
		TargetSet();
		b_firstHit = true;
		Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Ready);
		Define.bTargetSet = false;
		Define.bBtnReadyActive = false;
		camMove.CameraMove(new Vector3(-77f, Define.cameraheight, 2500), Quaternion.identity);


		Img_Scoreboard0.SetActive(false);
		timerIMG.SetActive(false);

		if (Define.selectedTarget == 0)
		{
			timerIMG.SetActive(true);
			Score_Move.Instance.ScoreBoardActive(Img_Scoreboard0);
		}

		// Applies layout preset 0 to the scoreboard, closeup target and mask, with immediate set
		// to true.
		DynamicUISet(0, true);

		// ✨ 매치메이킹 오버레이 초기화
		UpdateMatchmakingOverlay();
	}

	public void DynamicUISet(int index, bool immediate = false)
	{
		// Each of the three controllers gets the same index for both position and size, so they
		// always switch together.
		scoreboard.SetPos(index, immediate);
		scoreboard.SetSize(index, immediate);
		closeupTarget.SetPos(index, immediate);
		closeupTarget.SetSize(index, immediate);
		mask.SetPos(index, immediate);
		mask.SetSize(index, immediate);
	}
	#endregion

	#region 매치메이킹 UI
	/// <summary>
	/// 매치메이킹 상태에 따라 오버레이를 표시/숨김
	/// </summary>
	void UpdateMatchmakingOverlay()
	{
		// The overlay appears only when matchmaking is on and the game state is matchmaking play;
		// the null checks let the page work without these UI objects assigned.
		bool showOverlay = Define.isMatchmaking &&
			Define.eNowGameState == Define.GAMESTATE.GAMESTATE_MATCHMAKING_PLAY;

		if (matchmakingOverlay != null)
			matchmakingOverlay.SetActive(showOverlay);

		if (matchmakingStatusText != null && showOverlay)
			matchmakingStatusText.text = "매치메이킹 중입니다...";
	}

	/// <summary>
	/// 매치메이킹 상태 텍스트 업데이트 (외부에서 호출 가능)
	/// </summary>
	public void SetMatchmakingStatus(string status)
	{
		if (matchmakingStatusText != null)
			matchmakingStatusText.text = status;
	}

	/// <summary>
	/// 매치메이킹 오버레이 숨김
	/// </summary>
	public void HideMatchmakingOverlay()
	{
		if (matchmakingOverlay != null)
			matchmakingOverlay.SetActive(false);
	}
	#endregion

	// Update is called once per frame
	void Update()
	{
		txt_shotcount.text = shotcount.ToString();
		txt_totalscore.text = totalscore.ToString("n1");
		txt_score.text = _score.ToString("n1");

		// Define.bBtnRetry is cleared first so the retry runs only once per request, and the timer
		// reset inside Score_Time_Clear also sets Define.bStopTimer back to false.
		if (Define.bBtnRetry)
		{
			Define.bBtnRetry = false;
			Define.bTargetSet = false;
			Define.bBtnReadyActive = false;
			Define.ClearBullet();
			Score_Time_Clear();
			EventSub();
			if (Define.selectedTarget == 0)//Hit 1man
			{
				Score_Move.Instance.ScoreBoardActive(Img_Scoreboard0);
			}
		}
		// Moves Target0 back to the selected range whenever Define.TargetMove is raised, then
		// clears the flag.
		if (Define.TargetMove)
		{
			Define.TargetMove = false;
			Target_Range_set.Instance.Target_Range_Set(Target0, 0, Define.selectedRange);
		}
	}

	public void Release()
	{
		Define.bUISound = false;
		stopwatch.Stop();

		foreach (GameObject item in Define.BulletList)
		{
			Destroy(item);
		}
		// RemoveAll with an always-true predicate empties the list after each object has been
		// destroyed.
		Define.BulletList.RemoveAll(x => true);

		foreach (GameObject item in Define.TargetBulletList)
		{
			Destroy(item);
		}
		Define.TargetBulletList.RemoveAll(x => true);

		// ✨ 매치메이킹 오버레이 숨김
		HideMatchmakingOverlay();

		this.gameObject.SetActive(false);
	}

	private void EventSub()
	{
		Debug.Log("[EventSub]: subscribe gamestart()");
		// Removed before it is added, so a round left before its start (NotReady, Home) does not
		// leave a second subscription that would start the timer twice.
		Game_Mgr.Instance.DialogPage.Page3_startHandler -= GameStart;
		Game_Mgr.Instance.DialogPage.Page3_startHandler += GameStart;
	}

	public void Score_Time_Clear()
	{
		shotcount = 0;
		_score = 0;
		totalscore = 0;
		// Clearing this flag keeps a leftover stop request from ending the next countdown as soon
		// as it begins.
		Define.bStopTimer = false;
		Game_Mgr.Instance.closeupTarge.Active(false);
		Game_Mgr.Instance.closeupTarge.clearBullet();
		Game_Mgr.Instance.scorePOP.disableALL();
		Game_Mgr.Instance.shotGrid.shotInfoClear();
		for (int i = 0; i < txt0_score.Length; i++)
		{
			txt0_score[i].text = "0";
		}
		b_firstHit = true;

		if (Define.selectedTarget == 0)// Hit 1man
		{
			// The five timer texts hold hundreds, tens and units of seconds, then tenths and
			// hundredths, so 500 shows as 5 0 0 0 0 and 15 as 0 1 5 0 0.
			m_fTimer = 500.0f;
			Text_Timer[0].GetComponent<Text>().text = string.Format("{0:0}", 5);
			Text_Timer[1].GetComponent<Text>().text = string.Format("{0:0}", 0);
			Text_Timer[2].GetComponent<Text>().text = string.Format("{0:0}", 0);
			Text_Timer[3].GetComponent<Text>().text = string.Format("{0:0}", 0);
			Text_Timer[4].GetComponent<Text>().text = string.Format("{0:0}", 0);
		}
		else
		{
			m_fTimer = 15.0f;
			Text_Timer[0].GetComponent<Text>().text = string.Format("{0:0}", 0);
			Text_Timer[1].GetComponent<Text>().text = string.Format("{0:0}", 1);
			Text_Timer[2].GetComponent<Text>().text = string.Format("{0:0}", 5);
			Text_Timer[3].GetComponent<Text>().text = string.Format("{0:0}", 0);
			Text_Timer[4].GetComponent<Text>().text = string.Format("{0:0}", 0);
		}
	}

	public void OnClickEvent(Vector3 worldpos)
	{
		shotcount += 1;
		_score = 0;

		Vector2 bias = new Vector2(0, 26);



		GameObject obj = null;
		// The 2D lookup is tried first with a 26-unit vertical bias; the 3D raycast is used only
		// when it finds nothing.
		obj = Define.GetClickGameObject2D(worldpos, bias);

		RaycastHit hit3D = Define.GetClickGameObject3D(worldpos);
		if (obj == null)
		{
			try
			{
				// When the raycast hit nothing its collider is null, and the exception that
				// follows is caught and treated as a miss.
				obj = hit3D.collider.gameObject;
			}
			catch 
			{
				obj = null;
				Debug.Log("Nothing");
			}
		}

		if (Define.bStopSlide)
		{
			Define.bStopSlide = false;
		}

		if (obj == null)//Miss
		{
			SoundMgr.Instance.Play_Eftsound(SoundMgr.eEFT_SOUND.eEFT_SOUND_MissA1);
			CheckClear();
			return;
		}

		if (obj.name.Contains("Target"))
		{
			//stop timer
			if (b_firstHit)
			{
				b_firstHit = false;
				stopwatch.Stop();
			}

			GameObject nBullet = Define.NewCreateBullet(obj.gameObject.transform, worldpos, bias);
			nBullet.transform.Find("BulletEffect2").transform.Find("Mark").gameObject.SetActive(true);

			nBullet.transform.localScale = new Vector3(0.57f, 0.57f, 0.5f);
			nBullet.transform.localPosition = nBullet.transform.localPosition + new Vector3(0, 0, -15);
			Define.BulletChange(nBullet, "BulletEffect2");

			Game_Mgr.Instance.closeupTarge.Active(true);
			Game_Mgr.Instance.closeupTarge.addBullet(nBullet.transform.localPosition, shotcount, true);

			// The ring value is taken from the part of the hit object's name after the first
			// underscore, e.g. "Target_8" gives 8; a value of 0 adds no score.
			int score = int.Parse(obj.transform.name.Split('_')[1]);
			if (score != 0)
			{
				if (Define.selectedTarget == 0)
				{
					if (score >= 11)
					{
						// Rings 11 and up are scored by the bullet's distance from the centre
						// point (0, 92.5) in the target's local space, not by the ring value.
						float dis = Vector2.Distance(nBullet.transform.localPosition, new Vector2(0, 92.5f));
						float centerScore = centerScoreCal(dis);
						totalscore += centerScore;
						_score = centerScore;
						// In this mode each shot has its own score slot; in the other mode every
						// shot overwrites slot 0.
						txt0_score[shotcount - 1].text = centerScore.ToString("n1");
					}
					else
					{
						totalscore += score;
						_score = score;
						txt0_score[shotcount - 1].text = score.ToString();

					}

				}
				else
				{


					if (score >= 11)
					{
						float dis = Vector2.Distance(nBullet.transform.localPosition, new Vector2(0, 92.5f));
						float centerScore = centerScoreCal(dis);
						totalscore += centerScore;
						_score = centerScore;
						txt0_score[0].text = _score.ToString("n1");
					}
					else
					{
						totalscore += score;
						_score = score;
						txt0_score[0].text = _score.ToString();

					}



				}
				// The popup always shows the integer ring value, even when the recorded score came
				// from centerScoreCal.
				Game_Mgr.Instance.scorePOP.popScore(score);
			}


			// The shot grid gets this shot's score and the direction from the bullet to centerObj.
			Game_Mgr.Instance.shotGrid.shotInfoAdd(shotcount, _score, getdir(nBullet.transform.position, centerObj.transform.position));
			SoundMgr.Instance.Play_Eftsound(SoundMgr.eEFT_SOUND.eEFT_SOUND_Hit_A_2);
			CheckClear();
		}
		else
		{
			CheckClear();
		}
	}

	Quaternion getdir(Vector3 v1, Vector3 v2)
	{
		// Vector3.Angle is unsigned (0 to 180), so the sign comes from which side of the centre
		// the bullet is on. A bullet straight below the centre gives angle 0, and one to the right
		// gives a positive z rotation.
		float angle = Vector3.Angle(Vector3.up, (v2 - v1));

		if (v1.x > v2.x)
		{
			return Quaternion.Euler(new Vector3(0, 0, angle));
		}
		else
		{
			return Quaternion.Euler(new Vector3(0, 0, -1 * angle));
		}
	}

	/// <summary>
	/// Scores are 10.9 within 3 units and drop by 0.036 per unit after that; for example d = 25
	/// gives 10.9 - 0.9 = 10.0.
	/// </summary>
	float centerScoreCal(float d)
	{
		float score = 0;
		if (d < 3f)
		{
			score = 10.9f;
		}
		else
		{
			score = 10.9f - (d * 0.036f);
		}

		return score;
	}


	#region 그외
	void CheckClear()
	{
		// Runs only in selectedTarget 0, and the check against DIALOG_Clear stops the Clear dialog
		// from opening again for shots after the tenth.
		if (shotcount >= 10 && Define.eDialogMessage != Define.DIALOG_MESSAGE.DIALOG_Clear && Define.selectedTarget == 0)
		{
			Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Clear);
			Target_Range_set.Instance.Target_Range_Set(Target0, 0, Define.selectedRange);

			// ✨ 서버 전송용 Score 저장 (1인 플레이)
			if (Define.shooterData != null)
			{
				Define.shooterData.Score = totalscore;
			}
			// StartTimer reads this on its next frame, freezes the displayed time and ends.
			Define.bStopTimer = true;
		}
	}

	void TargetConstraintsNone()
	{
		// Resets the mesh and position catcher of both targets to their starting rotations and
		// removes every Rigidbody constraint.
		Target0.transform.Find("TargetMesh").localEulerAngles = new Vector3(90, 0, 180);
		Target0.transform.Find("TarPosCatcher").localEulerAngles = Vector3.zero;
		Target1.transform.Find("TargetMesh").localEulerAngles = new Vector3(90, 0, 180);
		Target1.transform.Find("TarPosCatcher").localEulerAngles = Vector3.zero;
		Target0.transform.Find("TargetMesh").GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
		Target0.transform.Find("TarPosCatcher").GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
		Target1.transform.Find("TargetMesh").GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
		Target1.transform.Find("TarPosCatcher").GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
	}

	public void OnArcadePush(string keys)
	{
		// Arcade key input is passed on only while the slide menu is active; otherwise it is
		// ignored.
		if (Game_Mgr.Instance.SlideMenu.gameObject.activeSelf)
		{
			Game_Mgr.Instance.SlideMenu.OnArcadePush(keys);
		}
	}


	#endregion
	#region Target


	#region Timer

	public void GameStart()
	{
		// Restart already starts the stopwatch from zero, so the Start call after it changes
		// nothing.
		stopwatch.Restart();
		stopwatch.Start();
		Game_Mgr.Instance.SlideMenu.initialize();
		if (Define.selectedTarget == 0)
		{
			// Only selectedTarget 0 has a running countdown; in the other mode the timer text
			// stays at its reset value.
			StartCoroutine(StartTimer());
		}
	}

	void TargetActive()
	{
		Target0.SetActive(false);
		Target1.SetActive(false);

		Target = Target0;
		Target_Range_set.Instance.TargetActive(Target, UICamera, Charactor);
	}

	void TargetSet()
	{
		Game_Mgr.Instance.TargetHeightRandomChange();
		// Gives both targets fixed range values, with only the last argument different (99 and
		// 508), after the random height change.
		Target_Range_set.Instance.Target_Range_Set(Target0, 10f, 132f, 99f);
		Target_Range_set.Instance.Target_Range_Set(Target1, 10f, 132f, 508f);
	}

	IEnumerator Zoom_In_Effect()
	{
		// Yields one frame per pass and never leaves the loop on its own.
		while (true)
		{
			yield return null;
		}
	}


	IEnumerator StartTimer()
	{
		while (true)
		{
			int[] ntimer = new int[5];
			if (Define.bStopTimer)
			{
				Define.bStopTimer = false;
				m_iTime = (int)m_fTimer;
				// Splits the seconds into digits; for example 123.5 gives 1, 2, 3, then 5 tenths
				// and 0 hundredths.
				ntimer[0] = (int)m_fTimer / 100;
				ntimer[1] = ((int)m_fTimer % 100) / 10;
				ntimer[2] = ((int)m_fTimer % 100) % 10;
				ntimer[3] = (int)((m_fTimer % 1) * 10);
				ntimer[4] = ((int)((m_fTimer % 1) * 100)) % 10;
				for (int i = 0; i < Text_Timer.Length; i++)
				{
					Text_Timer[i].text = ntimer[i].ToString();
				}

				// A stop that ends in the Continue dialog resets the round and resubscribes
				// GameStart so the next start signal can begin a new countdown.
				if (Define.eDialogMessage == Define.DIALOG_MESSAGE.DIALOG_Continue)
				{
					Score_Time_Clear();
					EventSub();
				}
				break;
			}
			yield return null;
			// The clock is reduced only after a yield, so each pass takes away one frame's time.
			m_fTimer -= Time.deltaTime;
			ntimer[0] = (int)m_fTimer / 100;
			ntimer[1] = ((int)m_fTimer % 100) / 10;
			ntimer[2] = ((int)m_fTimer % 100) % 10;
			ntimer[3] = (int)((m_fTimer % 1) * 10);
			ntimer[4] = ((int)((m_fTimer % 1) * 100)) % 10;
			for (int i = 0; i < Text_Timer.Length; i++)
			{
				Text_Timer[i].text = ntimer[i].ToString();
			}

			if (0 >= m_fTimer)
			{
				// After one more frame the display is set to zero and the slide menu's Stop button
				// is pressed through code. The loop then keeps running until Define.bStopTimer is
				// set.
				yield return null;
				m_fTimer = 0;
				Text_Timer[0].text = string.Format("{0:0}", 0);
				Text_Timer[1].text = string.Format("{0:0}", 0);
				Text_Timer[2].text = string.Format("{0:0}", 0);
				Text_Timer[3].text = string.Format("{0:0}", 0);
				Text_Timer[4].text = string.Format("{0:0}", 0);
				Game_Mgr.Instance.SlideMenu.transform.Find("Button").transform.Find("Stop").GetComponent<Button>().onClick.Invoke();
			}
		}
	}
	#endregion
	#endregion
}
