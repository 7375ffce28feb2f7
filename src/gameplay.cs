/*
 * Runs one level of the game. On Start it hides every menu canvas, activates the chosen player
 * model, and uses the level argument (A1 to A20) to pick a countdown length, a spawn point and a
 * goal text, then keeps the timer frozen until ok() is pressed. Each Update counts the timer down,
 * turns one-frame trigger flags into level score and checks the score against a per-level target.
 * Reaching the target runs waitsuccess once, which swaps cameras, marks the level completed and
 * later adds the score to the saved TotalScore, while the timer falling below one shows the fail
 * window instead. nextLevel reads the completed flag to choose between the next level and a level
 * select scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Linq;
using SIS;

/// <summary>
/// Needs an AudioSource on the same GameObject and every public canvas, text and object reference
/// assigned in the scene, because Start uses them directly.
/// </summary>
public class gameplay : MonoBehaviour {
	/// <summary>
	/// Set only by MarkLevelCompleted; WaitForAnimation reads it to decide whether to advance or
	/// return to level select.
	/// </summary>
	bool completed;
	public Canvas RateWind,Startcanvas;
	public Text lvl;
	public Canvas successwind;
	public Canvas failwind;
	public Canvas pausewind;

	/// <summary>
	/// Score earned in the current level, starting at 0 on each load and compared with the level's
	/// target in Update.
	/// </summary>
	public  int levelsore;
	/// <summary>
	/// Copy of the saved "TotalScore" preference, re-read every Update so waitsuccess adds to the
	/// current stored value.
	/// </summary>
	public int totalscore;
	public Text leveltxt;

	/// <summary>
	/// Seconds left in the level; Start sets it from the level argument and Update counts it down
	/// once Stoptime is false.
	/// </summary>
	public float MyTimer;
	public Text Time1;
	public Text totltxt;
	public Text failed_txt;
	/// <summary>
	/// While true the countdown is frozen: it is set at Start until ok() runs and again on success.
	/// </summary>
	bool Stoptime;

	public GameObject joystick;

	/// <summary>
	/// Lamposttrig, civildead and ForcTrig are one-shot flags: Update adds their points and clears
	/// them, so each raised flag scores once per frame.
	/// </summary>
	public bool Lamposttrig;
	public bool civildead;

	public bool ForcTrig;
	public bool Attac_Civilian;
	public bool LevelCompleted1;
	public GameObject cam1;
	public GameObject cam2;
	public GameObject Bloodparticle;
	public GameObject attackpoint;

	public Transform[] Player_1;
	public GameObject[] Player_pos;

	/// <summary>
	/// Update deactivates entries 0 to 2, so the array needs at least three players, and
	/// inappurchase.count picks the one shown.
	/// </summary>
	public GameObject[] Current_player;
	public AudioClip sound_touch;
	private AudioSource audio;
	private AudioClip defaultClip;
	public AudioClip Win_Sound;
	public bool adsOff;
	public bool suucessTrig;
	public static bool AdOnes;
	private int successStarted;


	// Use this for initialization
	void Start () {
		// Resets time scale because a previous fail or pause may have left it at 0 before the
		// scene was reloaded.
		Time.timeScale = 1;
		audio = GetComponent<AudioSource> ();
		audio.volume = 1f; 
		defaultClip = audio.clip;
		joystick.SetActive (false);
		levelsore = 0;
		cam1.SetActive (true);
		cam2.SetActive (false);
		Stoptime = true;
		LevelCompleted1 = false;
		// Each canvas is fetched again from its own GameObject; all five are hidden so only the
		// start canvas of a matched level appears.
		successwind = successwind.GetComponent<Canvas>();
		failwind = failwind.GetComponent<Canvas>();
		pausewind = pausewind.GetComponent<Canvas>();
		Startcanvas = Startcanvas.GetComponent<Canvas>();
		RateWind = RateWind.GetComponent<Canvas>();
		Startcanvas.enabled = false;
		successwind.enabled = false;
		failwind.enabled = false;
		pausewind.enabled = false;
		RateWind.enabled = false;
		for (int z = 0; z < 3; z++) {
			Current_player [z].SetActive (false);
		}
		Current_player [inappurchase.count].SetActive (true);
		Debug.Log ("GetType:" + Current_player [inappurchase.count].GetType ());
		// The argument "An" moves the player to Player_pos[n-1] and sets the countdown, so
		// Player_pos needs 20 entries; if no argument matches, the start canvas stays hidden and
		// MyTimer keeps its inspector value.
		if (MadLevelManager.MadLevel.arguments == "A1") {
			MyTimer = 150;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[0].transform.position;
			// The score quoted in each goal text is the one Update checks for that level, so
			// change both together.
			string b2 = "摧毁能摧毁的一切，150分完成任务";

			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A2") {
			MyTimer = 150;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[1].transform.position;
			string b2 = "摧毁能摧毁的一切，250分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A3") {
			MyTimer = 350;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[2].transform.position;
			string b2 = "摧毁能摧毁的一切，350分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A4") {
			MyTimer = 350;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position =Player_pos[3].transform.position;
			string b2 = "摧毁能摧毁的一切，450分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A5") {
			MyTimer = 350;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position =Player_pos[4].transform.position;
			string b2 = "摧毁能摧毁的一切，570分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A6") {
			MyTimer = 350;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position =Player_pos[5].transform.position;
			string b2 = "摧毁能摧毁的一切，650分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A7") {
			MyTimer = 350;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position =Player_pos[6].transform.position;
			string b2 = "摧毁能摧毁的一切，750分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A8") {
			MyTimer = 350;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position =Player_pos[7].transform.position;
			string b2 = "摧毁能摧毁的一切，850分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A9") {
			MyTimer = 350;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[8].transform.position;
			string b2 = "摧毁能摧毁的一切，950分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A10") {
			MyTimer = 350;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[9].transform.position;
			string b2 = "摧毁能摧毁的一切，850分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A11") {
			MyTimer = 600;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[10].transform.position;
			string b2 = "摧毁能摧毁的一切，950分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A12") {
			MyTimer = 650;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[11].transform.position;
			string b2 = "摧毁能摧毁的一切，950分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A13") {
			MyTimer = 650;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[12].transform.position;
			string b2 = "摧毁能摧毁的一切，950分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A14") {
			MyTimer = 650;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[13].transform.position;
			string b2 = "摧毁能摧毁的一切，1100分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A15") {
			MyTimer = 650;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[14].transform.position;
			string b2 = "摧毁能摧毁的一切，1200分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A16") {
			MyTimer = 650;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[15].transform.position;
			string b2 = "摧毁能摧毁的一切，1250分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A17") {
			MyTimer = 650;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[16].transform.position;
			string b2 = "摧毁能摧毁的一切，1300分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A18") {
			MyTimer = 650;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[17].transform.position;
			string b2 = "摧毁能摧毁的一切，1350分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A19") {
			MyTimer = 650;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[18].transform.position;
			string b2 = "摧毁能摧毁的一切，1400分完成任务";
			lvl.text = b2;
		}
		if (MadLevelManager.MadLevel.arguments == "A20") {
			MyTimer = 650;
			Startcanvas.enabled = true;
			Player_1 [0].transform.position = Player_pos[19].transform.position;
			string b2 = "摧毁能摧毁的一切，1500分完成任务";
			lvl.text = b2;
		}
	}
	/// <summary>
	/// Closes the rating window and returns to the start canvas with normal time scale.
	/// </summary>
	public void NoRate(){
		Time.timeScale =1;
		RateWind.enabled = false;
		Startcanvas.enabled = true;
	}
	/// <summary>
	/// Same as NoRate but first plays the click sound and opens the store page.
	/// </summary>
	public void Rate1(){
		Play_ButtonClickSound ();
		Time.timeScale =1;
		Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.policegame");
		RateWind.enabled = false;
		Startcanvas.enabled = true;
	}

	/// <summary>
	/// PlayClipAtPoint uses a temporary source at this object's position, so the click still plays
	/// while this object's own AudioSource is busy.
	/// </summary>
	private void Play_ButtonClickSound()
	{
		AudioSource.PlayClipAtPoint (sound_touch, transform.position);
	}

	/// <summary>
	/// After a tenth of a second, restarts the AudioSource on its original clip in a loop.
	/// </summary>
	private IEnumerator waitSeconds()
	{   
		yield return new WaitForSeconds(.1f);
		audio.clip = this.defaultClip; 
		audio.loop = true;    
		audio.Play();


	}
	/// <summary>
	/// Start button of the goal canvas: releasing Stoptime lets Update begin the countdown and
	/// enabling the joystick gives the player control.
	/// </summary>
	public void ok()
	{   
		Play_ButtonClickSound ();
		Stoptime = false;
		Startcanvas.enabled = false;
		joystick.SetActive (true);
	}
	void Update () 
	{
		// Refreshed each frame so waitsuccess and the fail text use the latest saved total.
		totalscore=PlayerPrefs.GetInt ("TotalScore");

		// Counting only runs above 1; for example 149.7 shows as "149". When MyTimer falls below 1
		// it is clamped to 0, so this fail branch then runs on every later frame, and time scale 0
		// stops further play.
		if (MyTimer > 1 && (Stoptime == false)) {
			MyTimer -= Time.deltaTime;
			Time1.text = "" + Mathf.FloorToInt (MyTimer);
		} else if (MyTimer < 1) {
			MyTimer = 0;
			joystick.SetActive (false);
			failwind.enabled = true;
			totalscore = PlayerPrefs.GetInt ("TotalScore");
			failed_txt.text = totalscore.ToString ();
			Time.timeScale = 0;
		}
		// Point values per trigger: ForcTrig 1, civildead 20, Lamposttrig 6.
		if (ForcTrig) {
			levelsore = levelsore + 1;
			leveltxt.text = levelsore.ToString ();
			ForcTrig = false;

		}
		// Unlike pausebutton, the Escape key shows the pause window and hides the joystick without
		// changing the time scale.
		if (Input.GetKey (KeyCode.Escape)) {
			pausewind.enabled = true;
			joystick.SetActive (false);
		}

		if (civildead == true) {
			levelsore = levelsore + 20;
			leveltxt.text = levelsore.ToString ();
			civildead = false;
		}
		if (Lamposttrig == true) {
			levelsore = levelsore + 6;
			leveltxt.text = levelsore.ToString ();
			Lamposttrig = false;
		}
		
		// successStarted latches the win so the success coroutine starts only once per load, even though
		// levelsore stays above the target on later frames. Targets here must match the numbers
		// written in the Start texts.
		if (MadLevelManager.MadLevel.arguments == "A1"){
			if(levelsore >= 150 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A2"){
			if(levelsore >= 250 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A3"){
			if(levelsore >= 350 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A4"){
			if(levelsore >= 450 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A5"){
			if(levelsore >= 570 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A6"){
			if(levelsore >= 650 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A7"){
			if(levelsore >= 750 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A8"){
			if(levelsore >= 850 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A9"){
			if(levelsore >= 950 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A10"){
			if(levelsore >= 850 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A11"){
			if(levelsore >= 950 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A12"){
			if(levelsore >= 950 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A13"){
			if(levelsore >= 950 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A14"){
			if(levelsore >= 1100 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A15"){
			if(levelsore >= 1200 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A16"){
			if(levelsore >= 1250 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A17"){
			if(levelsore >= 1300 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A18"){
			if(levelsore >= 1350 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A19"){
			if(levelsore >= 1400 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
		if (MadLevelManager.MadLevel.arguments == "A20"){
			if(levelsore >= 1500 && successStarted == 0)
			{
				StartCoroutine (waitsuccess ());
				successStarted = 1;
			}
		}
	}
	/// <summary>
	/// The win sequence. Both waits use scaled time, so a time scale of 0 delays them. Worked
	/// example: with a saved total of 1000 and a level score of 160, the new total is 1000 + 160 +
	/// 250 = 1410.
	/// </summary>
	private IEnumerator waitsuccess()
	{   
		yield return new WaitForSeconds(0.1f);

		audio.PlayOneShot (Win_Sound);
		cam1.SetActive (false);
		cam2.SetActive (true);
		joystick.SetActive (false);
		// Stopping the timer keeps the fail branch in Update from showing while the success window
		// waits its five seconds.
		Stoptime = true;
		// Marking completion before the five second wait lets nextLevel advance even if it is
		// pressed early.
		MarkLevelCompleted ();
		yield return new WaitForSeconds(5);
		successwind.enabled = true;
		PlayerPrefs.SetInt ("TotalScore",totalscore+levelsore+250);
		totalscore=PlayerPrefs.GetInt ("TotalScore");
		totltxt.text = totalscore.ToString ();
		LevelCompleted1 = false;
	}
	/// <summary>
	/// After 1.5 seconds switches from the gameplay camera to the second camera, as waitsuccess
	/// also does.
	/// </summary>
	private IEnumerator wait_cam()
	{   
		yield return new WaitForSeconds(1.5f);

		cam1.SetActive (false);
		cam2.SetActive (true);
	}


	/// <summary>
	/// Plays the click sound and defers navigation to WaitForAnimation, which waits two seconds
	/// first.
	/// </summary>
	public void nextLevel(){
		bool isPurchased = SIS.DBManager.isPurchased("no_ads");
		Play_ButtonClickSound ();

		StartCoroutine (WaitForAnimation());
	}
	public void HomeButton(){
		Play_ButtonClickSound ();
		Application.LoadLevel ("MainMenu");
	}

	/// <summary>
	/// Reloading the current scene runs Start again, which resets the score, timer, canvases and
	/// success latch.
	/// </summary>
	public void RestartButton()
	{
		bool isPurchased = SIS.DBManager.isPurchased("no_ads");
		Play_ButtonClickSound ();
		Application.LoadLevel (Application.loadedLevel);
	}
	public void RateButton()
		{
		Play_ButtonClickSound ();
		Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.policegame");

	}

	public void ResumeButton(){
		Play_ButtonClickSound ();
		Time.timeScale =1;
		joystick.SetActive (true);
		pausewind.enabled = false;
	}
	/// <summary>
	/// Pausing is only allowed while no success, fail or start window is shown, so a finished level
	/// cannot be paused over; it freezes time until ResumeButton sets it back to 1.
	/// </summary>
	public void pausebutton(){
		Play_ButtonClickSound ();
		if (!successwind.enabled && !failwind.enabled && !Startcanvas.enabled) {
			pausewind.enabled = true;
			joystick.SetActive (false);
			Time.timeScale = 0;
		}
	}
	/// <summary>
	/// Saves completion in the level profile under the current level name and sets the local
	/// completed flag.
	/// </summary>
	void MarkLevelCompleted() {
		MadLevelManager.MadLevelProfile.SetCompleted (MadLevelManager.MadLevel.currentLevelName, true);
		completed = true;
	}

 	/// <summary>
 	/// Choice order when completed: continue through a level extension if one can continue, else
 	/// the next level of type Level in the group, else level select. An uncompleted level always
 	/// goes to level select.
 	/// </summary>
 	IEnumerator WaitForAnimation () {
		
		yield return new WaitForSeconds(2.0f);
		
		// somehow go to next level
		if (completed) {
			if (MadLevelManager.MadLevel.hasExtension &&  MadLevelManager.MadLevel.CanContinue()) {
				MadLevelManager.MadLevel.Continue();
			} else if (MadLevelManager.MadLevel.HasNextInGroup(MadLevelManager.MadLevel.Type.Level)) {
				MadLevelManager.MadLevel.LoadNextInGroup(MadLevelManager.MadLevel.Type.Level);
			} else {
				
				// else, load select screen at the same level
				LoadLevelSelectScreen();
			}
		} else {

			LoadLevelSelectScreen();
		}
	}
	
	/// <summary>
	/// First tries the scene named "MainLevel"; if the active configuration has none, loads the
	/// lowest-order level of type Other in the current group, and only logs an error if that also
	/// finds nothing.
	/// </summary>
	public void LoadLevelSelectScreen() {
		if (MadLevelManager.MadLevel.activeConfiguration.FindLevelByName("MainLevel") != null) {
			MadLevelManager.MadLevel.LoadLevelByName("MainLevel");
			return;
		}


		// no level to return is known, just hop back to the first happened to be level
		// (for example, game may have different selection screen)
		string currentGroupName = MadLevelManager.MadLevel.currentGroupName;
		MadLevelManager.MadLevelConfiguration.Group group =
			MadLevelManager.MadLevel.activeConfiguration.FindGroupByName(currentGroupName);
		MadLevelManager.MadLevelConfiguration.Level level =
			MadLevelManager.MadLevel.activeConfiguration.levels.Where(level1 => level1.groupId == group.id
			                      && level1.type == MadLevelManager.MadLevel.Type.Other).OrderBy(level1 => level1.order)
				.FirstOrDefault();
		
		if (level != null) {
			MadLevelManager.MadLevel.LoadLevelByName(level.name);
		} else {
			Debug.LogError("Cannot found level to get back to :-(");
		}
	}


}
