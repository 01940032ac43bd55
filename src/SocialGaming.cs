/*
 * Tracks sign-in to a social gaming service and keeps eight achievement flags and one pending high
 * score in static fields mirrored to PlayerPrefs, keyed by player id, a hyphen, then the
 * achievement or leaderboard id. InitGameSession picks the platform and, for PLAY_GAMES, wires the
 * Play Games event handlers and starts sign-in; the success handler sets CONNECTED and reloads the
 * flags for that player. UpdateSocialGaming compares LoopHandler progress with each flag, marks
 * newly met ones and asks the service to unlock them. Service callbacks raise flags to 2 on
 * confirmation, and the score callbacks keep an unsent score for a later retry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31;

/// <summary>
/// All state is static, so every instance and every caller shares one session; the component itself
/// holds nothing per instance.
/// </summary>
[Serializable]
public class SocialGaming : MonoBehaviour
{
	/// <summary>
	/// Values for state. DISABLED is set when InitGameSession gets an unknown platform, and most
	/// public methods then return at once.
	/// </summary>
	public static int DISABLED = (-1);
	public static int DISCONNECTED = (0);
	public static int CONNECTING = (1);
	public static int CONNECTED = (2);
	/// <summary>
	/// Values for platform. NONE and DISABLED share -1, but they are compared against different
	/// fields.
	/// </summary>
	public static int NONE = (-1);
	public static int GAME_CENTER = (1);
	public static int PLAY_GAMES = (2);
	public static int HEY_ZAP = (3);
	public static int LOCAL = (0);
	public static int platform = NONE;
	public static int state = DISCONNECTED;
	/// <summary>
	/// Part of every PlayerPrefs key, so flags and pending scores are stored per player; changing
	/// it before a load or save reads or writes another player's entries.
	/// </summary>
	public static string playerIdentifier = string.Empty;
	public static string HIGHSCORES_LB_ID = "zafterme_leaderboard_01";
	/// <summary>
	/// Matches the eight flag fields below, which is also the most GetUnlockedAchievementsCount can
	/// return.
	/// </summary>
	public static int ACHIEVEMENTS_COUNT = (8);
	public static string METRO_ACH_ID = "zam_metro_reached";
	public static string SUNSET_ACH_ID = "zam_sunset_reached";
	public static string NIGHT_ACH_ID = "zam_night_reached";
	public static string DAWN_ACH_ID = "zam_dawn_reached";
	public static string SMASH_NOVICE_ACH_ID = "zam_smash_novice";
	public static string SMASH_ADVANCE_ACH_ID = "zam_smash_advance";
	public static string SMASH_EXPERT_ACH_ID = "zam_smash_expert";
	public static string SMASH_MASTER_ACH_ID = "zam_smash_master";
	public static int scoreStage01ToPost;
	/// <summary>
	/// Each flag is 0 when not reached, 1 once UpdateSocialGaming has marked it and sent the
	/// unlock, and 2 once the service has confirmed it.
	/// </summary>
	public static int METRO_REACHED;
	public static int SUNSET_REACHED;
	public static int NIGHT_REACHED;
	public static int DAWN_REACHED;
	public static int ZOMBIE_SMASH_NOVICE;
	public static int ZOMBIE_SMASH_ADVANCE;
	public static int ZOMBIE_SMASH_EXPERT;
	public static int ZOMBIE_SMASH_MASTER;

	public static void UnloadUnusedGameAssets()
	{
		//UnloadUnusedGameAssets
		if (platform != GAME_CENTER || state == DISABLED)
		{
			// Destroys the GameCenterManager object unless the platform is GAME_CENTER and social
			// gaming is enabled.
			GameObject temp01 = GameObject.Find("GameCenterManager");
			if (temp01 != null)
				UnityEngine.Object.Destroy((UnityEngine.Object)temp01);
		}
	}

	/// <summary>
	/// Resets the player id first, so keys built before the next sign-in are not tied to the
	/// previous player.
	/// </summary>
	public static void InitGameSession(int ptf)
	{
		// Inicializacion del estado social
		playerIdentifier = string.Empty;
		if (ptf == GAME_CENTER)
		{
		}
		else if (ptf == PLAY_GAMES)
		{
			platform = ptf;
			state = DISCONNECTED;

			// These handlers are added on every call with PLAY_GAMES; calling this once keeps a
			// single handler per event.
			GPGManager.authenticationSucceededEvent += AuthenticationSucceededEvent;
			GPGManager.userSignedOutEvent += UserSignedOutEvent;
			GPGManager.authenticationFailedEvent += AuthenticationFailedEvent;
			GPGManager.submitScoreSucceededEvent += SubmitScoreSucceededEvent;
			GPGManager.submitScoreFailedEvent += SubmitScoreFailedEvent;

			PlayGameServices.init( "YOUR_CLIENT_ID.apps.googleusercontent.com", false, false, true );
			PlayGameServices.setToastSettings( GPGToastPlacement.Top );

			// Keeps CONNECTED if the success handler has already run; otherwise marks sign-in as
			// in progress.
			if (state != CONNECTED)
				state = CONNECTING;
		}
		else if (ptf == HEY_ZAP)
		{
			platform = ptf;
			state = DISCONNECTED;

			// For HEY_ZAP, AuthenticatePlayer issues no call, so state stays DISCONNECTED.
			AuthenticatePlayer();
		}
		else
		{
			platform = NONE;
			state = DISABLED;
		}
	}

	//Codigo Interno de Game Center - PlayerAuthenticated
	public static void PlayerAuthenticated()
	{
		state = CONNECTED;

		// Resends a score that an earlier failed report left in PlayerPrefs; ReportScoreFinished
		// clears it once the service accepts it.
		scoreStage01ToPost = PlayerPrefs.GetInt(playerIdentifier + "-" + HIGHSCORES_LB_ID, 0);
		if ( scoreStage01ToPost > 0 )
			PostScore(scoreStage01ToPost, HIGHSCORES_LB_ID);
		
		METRO_REACHED = PlayerPrefs.GetInt(playerIdentifier + "-" + METRO_ACH_ID, 0);
		SUNSET_REACHED = PlayerPrefs.GetInt(playerIdentifier + "-" + SUNSET_ACH_ID, 0);
		NIGHT_REACHED = PlayerPrefs.GetInt(playerIdentifier + "-" + NIGHT_ACH_ID, 0);
		DAWN_REACHED = PlayerPrefs.GetInt(playerIdentifier + "-" + DAWN_ACH_ID, 0);

		ZOMBIE_SMASH_NOVICE = PlayerPrefs.GetInt(playerIdentifier + "-" + SMASH_NOVICE_ACH_ID, 0);
		ZOMBIE_SMASH_ADVANCE = PlayerPrefs.GetInt(playerIdentifier + "-" + SMASH_ADVANCE_ACH_ID, 0);
		ZOMBIE_SMASH_EXPERT = PlayerPrefs.GetInt(playerIdentifier + "-" + SMASH_EXPERT_ACH_ID, 0);
		ZOMBIE_SMASH_MASTER = PlayerPrefs.GetInt(playerIdentifier + "-" + SMASH_MASTER_ACH_ID, 0);

		// Runs after the flags are reloaded, so any platform work inside it sees this player's
		// values.
		FlushAchievements();
	}
	
	public static void PlayerLoggedOut()
	{
		playerIdentifier = string.Empty;
		state = DISCONNECTED;
	}

	public static void PlayerFailedToAuthenticate(string error)
	{
		state = DISCONNECTED;
	}

	//Codigo Interno de Game Center - AchievementsLoaded
	public static void AchievementsLoaded(List<GameCenterAchievement> achievements)
	{
		GameCenterAchievement nextAchievement = null;
		string temp01;

		// Walks the list through the UnityScript runtime enumerator, coercing any item that is not
		// already a GameCenterAchievement.
		System.Collections.IEnumerator enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(achievements);
		while (enumerator.MoveNext())
		{
			object temp = enumerator.Current;
			if (!(temp is GameCenterAchievement))
				temp = Boo.Lang.Runtime.RuntimeServices.Coerce(temp, typeof(GameCenterAchievement));
			nextAchievement = ((GameCenterAchievement)temp);

			temp01 = nextAchievement.identifier;

			UnityScript.Lang.UnityRuntimeServices.Update(enumerator, nextAchievement);
			
			// Each matching id gets 2 at exactly 100 percent and 0 otherwise, and the value is
			// written to PlayerPrefs. A local 1 that the service reports below 100 drops to 0, so
			// UpdateSocialGaming sends the unlock again on its next pass. Ids matching none of the
			// eight are ignored.
			if (temp01 == METRO_ACH_ID)
			{
				if (nextAchievement.percentComplete == 100f)
				{
					METRO_REACHED = 2;
					PlayerPrefs.SetInt(playerIdentifier + "-" + METRO_ACH_ID, METRO_REACHED);
				}
				else
				{
					METRO_REACHED = 0;
					PlayerPrefs.SetInt(playerIdentifier + "-" + METRO_ACH_ID, METRO_REACHED);
				}
			}
			else if (temp01 == SUNSET_ACH_ID)
			{
				if (nextAchievement.percentComplete == 100f)
				{
					SUNSET_REACHED = 2;
					PlayerPrefs.SetInt(playerIdentifier + "-" + SUNSET_ACH_ID, SUNSET_REACHED);
				}
				else
				{
					SUNSET_REACHED = 0;
					PlayerPrefs.SetInt(playerIdentifier + "-" + SUNSET_ACH_ID, SUNSET_REACHED);
				}
			}
			else if (temp01 == NIGHT_ACH_ID)
			{
				if (nextAchievement.percentComplete == 100f)
				{
					NIGHT_REACHED = 2;
					PlayerPrefs.SetInt(playerIdentifier + "-" + NIGHT_ACH_ID, NIGHT_REACHED);
				}
				else
				{
					NIGHT_REACHED = 0;
					PlayerPrefs.SetInt(playerIdentifier + "-" + NIGHT_ACH_ID, NIGHT_REACHED);
				}
			}
			else if (temp01 == DAWN_ACH_ID)
			{
				if (nextAchievement.percentComplete == 100f)
				{
					DAWN_REACHED = 2;
					PlayerPrefs.SetInt(playerIdentifier + "-" + DAWN_ACH_ID, DAWN_REACHED);
				}
				else
				{
					DAWN_REACHED = 0;
					PlayerPrefs.SetInt(playerIdentifier + "-" + DAWN_ACH_ID, DAWN_REACHED);
				}
			}
			else if (temp01 == SMASH_NOVICE_ACH_ID)
			{
				if (nextAchievement.percentComplete == 100f)
				{
					ZOMBIE_SMASH_NOVICE = 2;
					PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_NOVICE_ACH_ID, ZOMBIE_SMASH_NOVICE);
				}
				else
				{
					ZOMBIE_SMASH_NOVICE = 0;
					PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_NOVICE_ACH_ID, ZOMBIE_SMASH_NOVICE);
				}
			}
			else if (temp01 == SMASH_ADVANCE_ACH_ID)
			{
				if (nextAchievement.percentComplete == 100f)
				{
					ZOMBIE_SMASH_ADVANCE = 2;
					PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_ADVANCE_ACH_ID, ZOMBIE_SMASH_ADVANCE);
				}
				else
				{
					ZOMBIE_SMASH_ADVANCE = 0;
					PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_ADVANCE_ACH_ID, ZOMBIE_SMASH_ADVANCE);
				}
			}
			else if (temp01 == SMASH_EXPERT_ACH_ID)
			{
				if (nextAchievement.percentComplete == 100f)
				{
					ZOMBIE_SMASH_EXPERT = 2;
					PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_EXPERT_ACH_ID, ZOMBIE_SMASH_EXPERT);
				}
				else
				{
					ZOMBIE_SMASH_EXPERT = 0;
					PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_EXPERT_ACH_ID, ZOMBIE_SMASH_EXPERT);
				}
			}
			else if (temp01 == SMASH_MASTER_ACH_ID)
			{
				if (nextAchievement.percentComplete == 100f)
				{
					ZOMBIE_SMASH_MASTER = 2;
					PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_MASTER_ACH_ID, ZOMBIE_SMASH_MASTER);
				}
				else
				{
					ZOMBIE_SMASH_MASTER = 0;
					PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_MASTER_ACH_ID, ZOMBIE_SMASH_MASTER);
				}
			}
		}
	}

	public static void ReportScoreFinished(string leaderBoardId)
	{
		// Clears the pending score in memory and in PlayerPrefs only for the high-score board, so
		// a later sign-in does not resend it.
		if (leaderBoardId == HIGHSCORES_LB_ID)
		{
			scoreStage01ToPost = 0;
			PlayerPrefs.SetInt(playerIdentifier + "-" + HIGHSCORES_LB_ID, 0);
		}
	}

	public static void ReportScoreFailed(string error)
	{
		// Keeps the higher of the unsent score and the stored one. Example: pending 1200 and
		// stored 900 stores 1200; if 1500 is stored, it stays.
		if ( scoreStage01ToPost > 0 )
		{
			int previousScore = PlayerPrefs.GetInt(playerIdentifier + "-" + HIGHSCORES_LB_ID, 0);
			if ( scoreStage01ToPost > previousScore )
				PlayerPrefs.SetInt(playerIdentifier + "-" + HIGHSCORES_LB_ID, scoreStage01ToPost);
		}
	}

	/// <summary>
	/// Marks a service-confirmed unlock as 2 and saves it; GetUnlockedAchievementsCount counts it
	/// just as it counts 1.
	/// </summary>
	public static void ReportAchievementFinished(string id)
	{
		if (id == METRO_ACH_ID)
		{
			METRO_REACHED = 2;
			PlayerPrefs.SetInt(playerIdentifier + "-" + METRO_ACH_ID, METRO_REACHED);
		}
		else if (id == SUNSET_ACH_ID)
		{
			SUNSET_REACHED = 2;
			PlayerPrefs.SetInt(playerIdentifier + "-" + SUNSET_ACH_ID, SUNSET_REACHED);
		}
		else if (id == NIGHT_ACH_ID)
		{
			NIGHT_REACHED = 2;
			PlayerPrefs.SetInt(playerIdentifier + "-" + NIGHT_ACH_ID, NIGHT_REACHED);
		}
		else if (id == DAWN_ACH_ID)
		{
			DAWN_REACHED = 2;
			PlayerPrefs.SetInt(playerIdentifier + "-" + DAWN_ACH_ID, DAWN_REACHED);
		}
		else if (id == SMASH_NOVICE_ACH_ID)
		{
			ZOMBIE_SMASH_NOVICE = 2;
			PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_NOVICE_ACH_ID, ZOMBIE_SMASH_NOVICE);
		}
		else if (id == SMASH_ADVANCE_ACH_ID)
		{
			ZOMBIE_SMASH_ADVANCE = 2;
			PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_ADVANCE_ACH_ID, ZOMBIE_SMASH_ADVANCE);
		}
		else if (id == SMASH_EXPERT_ACH_ID)
		{
			ZOMBIE_SMASH_EXPERT = 2;
			PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_EXPERT_ACH_ID, ZOMBIE_SMASH_EXPERT);
		}
		else if (id == SMASH_MASTER_ACH_ID)
		{
			ZOMBIE_SMASH_MASTER = 2;
			PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_MASTER_ACH_ID, ZOMBIE_SMASH_MASTER);
		}
	}

	/// <summary>
	/// The Play Games user id becomes the key prefix, and the flags are reloaded from that player's
	/// saved values, defaulting to 0.
	/// </summary>
	public static void AuthenticationSucceededEvent(string user_id)
	{
		state = CONNECTED;
		playerIdentifier = user_id;
		
		METRO_REACHED = PlayerPrefs.GetInt(playerIdentifier + "-" + METRO_ACH_ID, 0);
		SUNSET_REACHED = PlayerPrefs.GetInt(playerIdentifier + "-" + SUNSET_ACH_ID, 0);
		NIGHT_REACHED = PlayerPrefs.GetInt(playerIdentifier + "-" + NIGHT_ACH_ID, 0);
		DAWN_REACHED = PlayerPrefs.GetInt(playerIdentifier + "-" + DAWN_ACH_ID, 0);
		
		ZOMBIE_SMASH_NOVICE = PlayerPrefs.GetInt(playerIdentifier + "-" + SMASH_NOVICE_ACH_ID, 0);
		ZOMBIE_SMASH_ADVANCE = PlayerPrefs.GetInt(playerIdentifier + "-" + SMASH_ADVANCE_ACH_ID, 0);
		ZOMBIE_SMASH_EXPERT = PlayerPrefs.GetInt(playerIdentifier + "-" + SMASH_EXPERT_ACH_ID, 0);
		ZOMBIE_SMASH_MASTER = PlayerPrefs.GetInt(playerIdentifier + "-" + SMASH_MASTER_ACH_ID, 0);
	}

	public static void UserSignedOutEvent()
	{
		playerIdentifier = string.Empty;
		state = DISCONNECTED;
	}

	public static void AuthenticationFailedEvent(string error)
	{
		state = DISCONNECTED;
	}

	public static void SubmitScoreSucceededEvent(string leaderboardId, Dictionary<string, object> dict)
	{
	}

	public static void SubmitScoreFailedEvent(string leaderboardId, string error)
	{
	}

	//Iniciando sesion en portal social.
	public static void AuthenticatePlayer()
	{
		//AuthenticatePlayer
		if (state == DISABLED)
			return;
		if (platform == GAME_CENTER)
		{
		}
		else if (platform == PLAY_GAMES)
		{
			// Starts sign-in only when not already signed in; the result comes back through the
			// handlers added in InitGameSession.
			if (!PlayGameServices.isSignedIn())
			{
				PlayGameServices.authenticate();
				if (state != CONNECTED)
					state = CONNECTING;
			}
		}
		else if (platform == HEY_ZAP)
		{
		}
	}
	
	public static void ShowLeaderboards()
	{
		//ShowLeaderboards
		if (state == DISABLED)
			return;
		if (platform == GAME_CENTER)
		{
		}
		else if (platform == PLAY_GAMES)
		{
			if (PlayGameServices.isSignedIn())
				PlayGameServices.showLeaderboards();	
			else
			{
				// If sign-in finishes during authenticate, the second check opens the board in the
				// same call; otherwise the player has to ask again.
				PlayGameServices.authenticate();
				if (state != CONNECTED)
					state = CONNECTING;

				if (PlayGameServices.isSignedIn())
					PlayGameServices.showLeaderboards();
			}
		}
		else if (platform == HEY_ZAP)
		{
		}
	}

	public static void ShowAchievements()
	{
		//ShowAchievements
		if (state == DISABLED)
			return;
		if (platform == GAME_CENTER)
		{
		}
		else if (platform == PLAY_GAMES)
		{
			// Unlike ShowLeaderboards, this does not start sign-in when the player is signed out.
			if (PlayGameServices.isSignedIn())
				PlayGameServices.showAchievements();
		}
		else if (platform == HEY_ZAP)
		{
		}
	}

	public static bool IsPlayerAuthenticated()
	{
		//IsPlayerAuthenticated
		bool flag;
		// True only when the platform is PLAY_GAMES, social gaming is enabled and the service
		// reports a sign-in; every other path gives false.
		if (state != DISABLED)
		{
			if (platform != GAME_CENTER)
			{
				if (platform == PLAY_GAMES)
				{
					flag = PlayGameServices.isSignedIn();
				}
				else
				{
					flag = false;
				}
			}
			else
			{
				flag = false;
			}
		}
		else
		{
			flag = false;
		}
		return (bool)flag;
	}
	
	public static void ClearSocialGamingData()
	{
 		//ClearSocialGamingData
 		if (state == DISABLED)
			return;
 		// Resets the in-memory flags but leaves PlayerPrefs untouched, so the next
 		// AuthenticationSucceededEvent or PlayerAuthenticated loads the saved values again.
 		if (platform == GAME_CENTER)
 		{
			scoreStage01ToPost = 0;
   		}
   		else if (platform == PLAY_GAMES)
   		{
   		}
   		else if (platform == HEY_ZAP)
   		{
   		}

		METRO_REACHED = 0;
		SUNSET_REACHED = 0;
		NIGHT_REACHED = 0;
		DAWN_REACHED = 0;
		
		ZOMBIE_SMASH_NOVICE = 0;
		ZOMBIE_SMASH_ADVANCE = 0;
		ZOMBIE_SMASH_EXPERT = 0;
		ZOMBIE_SMASH_MASTER = 0;
	}
	
	public static void PostScore(int score, string leaderboardID)
	{
		//PostScore
		if (state == DISABLED)
			return;
		if (platform == GAME_CENTER)
		{
		}
		else if (platform == PLAY_GAMES)
		{
			// Scores for any leaderboard id other than HIGHSCORES_LB_ID are dropped, as are scores
			// sent while signed out; nothing is kept for a retry here.
			if ( PlayGameServices.isSignedIn() == true && leaderboardID == HIGHSCORES_LB_ID )
				PlayGameServices.submitScore( "LEADERBOARD_HIGH_SCORE_ID", score );
		}
		else if (platform == HEY_ZAP)
		{
		}
	}

	public static void FlushAchievements()
	{
		//FlushAchievements
		if (state == DISABLED)
			return;
		if (platform == GAME_CENTER)
		{
		}
		else if (platform == PLAY_GAMES)
		{
		}
		else if (platform == HEY_ZAP)
		{
		}
	}
	
	/// <summary>
	/// Asks Play Games directly whatever the platform is, unless disabled. A lost sign-in runs the
	/// sign-out handler, clearing the player id and setting DISCONNECTED.
	/// </summary>
	public static bool CheckConnectionToGooglePlus()
	{
		//CheckConnectionToGooglePlus
		bool result;
		if (state == DISABLED)
		{
			result = false;
		}
		else if (!PlayGameServices.isSignedIn())
		{
			UserSignedOutEvent();
			result = false;
		}
		else
		{
			result = true;
		}
		return (bool)result;
	}

	//Quamtos logros se han completado.
	public static int GetUnlockedAchievementsCount()
	{
		//GetUnlockedAchievementsCount
		int temp01;
		// Counts flags above 0, so locally marked (1) and confirmed (2) achievements both count.
		// Example: METRO at 2 and SMASH_NOVICE at 1 give 2.
		if (state == DISABLED)
		{
			temp01 = 0;
		}
		else
		{
			int count = 0;
			if (METRO_REACHED > 0)
				count++;
			if (SUNSET_REACHED > 0)
				count++;
			if (NIGHT_REACHED > 0)
				count++;
			if (DAWN_REACHED > 0)
				count++;

			if (ZOMBIE_SMASH_NOVICE > 0)
				count++;
			if (ZOMBIE_SMASH_ADVANCE > 0)
				count++;
			if (ZOMBIE_SMASH_EXPERT > 0)
				count++;
			if (ZOMBIE_SMASH_MASTER > 0)
				count++;

			temp01 = count;
		}
		return (int)temp01;
	}

	//CONTROLA los valores de los logros en cada ciclo de juego.
	//
	//"ZOMBIES_SMASHED" --> Se van acumulando las veces que has aplastado o atropellado un zombie.
	//
	//"ZOMBIE_SMASH_NOVICE" --> Has aplastado o atropellado 50 zombies.
	//"ZOMBIE_SMASH_ADVANCE" --> Has aplastado o atropellado 125 zombies.
	//"ZOMBIE_SMASH_EXPERT" --> Has aplastado o atropellado 250 zombies.
	//"ZOMBIE_SMASH_MASTER" --> Has aplastado o atropellado 500 zombies.
	//
	public static void UpdateSocialGaming()
	{
		//UpdateSocialGaming
		if (state != CONNECTED)
			return;

		// Each achievement fires only from 0, so the request goes out once per player until the
		// flag is reset to 0. While sign-in is still in progress nothing is sent or stored; the
		// loop's next call after sign-in sends it.
		if (METRO_REACHED == 0 && LoopHandler.metroReachedAch == 1)
		{
			METRO_REACHED = 1;
			PlayerPrefs.SetInt(playerIdentifier + "-" + METRO_ACH_ID, METRO_REACHED);
			if (platform == GAME_CENTER)
			{
			}
			else if (platform == PLAY_GAMES)
			{
				PlayGameServices.unlockAchievement( "ACHIEVEMENT_METRO_ID", true );
			}
			else if (platform == HEY_ZAP)
			{
			}
		}
		
		if (SUNSET_REACHED == 0 && LoopHandler.sunsetReachedAch == 1)
		{
			SUNSET_REACHED = 1;
			PlayerPrefs.SetInt(playerIdentifier + "-" + SUNSET_ACH_ID, SUNSET_REACHED);
			if (platform == GAME_CENTER)
			{
			}
			else if (platform == PLAY_GAMES)
			{
				PlayGameServices.unlockAchievement( "ACHIEVEMENT_SUNSET_ID", true );
			}
			else if (platform == HEY_ZAP)
			{
			}
		}
		
		if (NIGHT_REACHED == 0 && LoopHandler.nightReachedAch == 1)
		{
			NIGHT_REACHED = 1;
			PlayerPrefs.SetInt(playerIdentifier + "-" + NIGHT_ACH_ID, NIGHT_REACHED);
			if (platform == GAME_CENTER)
			{
			}
			else if (platform == PLAY_GAMES)
			{
				PlayGameServices.unlockAchievement( "ACHIEVEMENT_NIGHT_ID", true );
			}
			else if (platform == HEY_ZAP)
			{
			}
		}
		
		if (DAWN_REACHED == 0 && LoopHandler.dawnReachedAch == 1)
		{
			DAWN_REACHED = 1;
			PlayerPrefs.SetInt(playerIdentifier + "-" + DAWN_ACH_ID, DAWN_REACHED);
			if (platform == GAME_CENTER)
			{
			}
			else if (platform == PLAY_GAMES)
			{
				PlayGameServices.unlockAchievement( "ACHIEVEMENT_DAWN_ID", true );
			}
			else if (platform == HEY_ZAP)
			{
			}
		}
		
		// The four smash checks are independent, so one call can fire several tiers. Example: a
		// count of 130 unlocks NOVICE (50) and ADVANCE (125) together, and EXPERT waits for 250.
		if (ZOMBIE_SMASH_NOVICE == 0 && LoopHandler.zombiesSmashedCount >= 50)
		{
			ZOMBIE_SMASH_NOVICE = 1;
			PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_NOVICE_ACH_ID, ZOMBIE_SMASH_NOVICE);
			if (platform == GAME_CENTER)
			{
			}
			else if (platform == PLAY_GAMES)
			{
				PlayGameServices.unlockAchievement( "ACHIEVEMENT_SMASH_NOVICE_ID", true );
			}
			else if (platform == HEY_ZAP)
			{
			}
		}
		
		// Like every tier, this writes the flag to PlayerPrefs before sending the unlock, so a
		// restart before confirmation keeps it at 1 and does not send it again.
		if (ZOMBIE_SMASH_ADVANCE == 0 && LoopHandler.zombiesSmashedCount >= 125)
		{
			ZOMBIE_SMASH_ADVANCE = 1;
			PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_ADVANCE_ACH_ID, ZOMBIE_SMASH_ADVANCE);
			if (platform == GAME_CENTER)
			{
			}
			else if (platform == PLAY_GAMES)
			{
				PlayGameServices.unlockAchievement( "ACHIEVEMENT_SMASH_ADVANCE_ID", true );
			}
			else if (platform == HEY_ZAP)
			{
			}
		}
		
		if (ZOMBIE_SMASH_EXPERT == 0 && LoopHandler.zombiesSmashedCount >= 250)
		{
			ZOMBIE_SMASH_EXPERT = 1;
			PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_EXPERT_ACH_ID, ZOMBIE_SMASH_EXPERT);
			if (platform == GAME_CENTER)
			{
			}
			else if (platform == PLAY_GAMES)
			{
				PlayGameServices.unlockAchievement( "ACHIEVEMENT_SMASH_EXPERT_ID", true );
			}
			else if (platform == HEY_ZAP)
			{
			}
		}

		if (ZOMBIE_SMASH_MASTER == 0 && LoopHandler.zombiesSmashedCount >= 500)
		{
			ZOMBIE_SMASH_MASTER = 1;
			PlayerPrefs.SetInt(playerIdentifier + "-" + SMASH_MASTER_ACH_ID, ZOMBIE_SMASH_MASTER);
			if (platform == GAME_CENTER)
			{
			}
			else if (platform == PLAY_GAMES)
			{
				PlayGameServices.unlockAchievement( "ACHIEVEMENT_SMASH_MASTER_ID", true );
			}
			else if (platform == HEY_ZAP)
			{
			}
		}
	}
}
