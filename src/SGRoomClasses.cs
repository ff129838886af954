using UnityEngine;

/// <summary>
/// Explicit values keep each member's integer stable.
/// </summary>
public enum activityType{
	NONE=0,
	ACTIVITY=1
};

/// <summary>
/// Explicit values keep each lock state's integer stable.
/// </summary>
public enum assistantLockState
{
    LOCKED = 0,
    UNLOCKED = 1,
    LEVELEDUP = 2

}
//Bullet States
public enum bulletState{
	NEW=0,			//a fresh bullet
	THROWN=1,		//bullet has been thrown
	USED=2			//bullet has been recycled
};
//Character States
public enum characterState{
	ENTERING=0,		//entering the spaceship
	IDLE=1,			//standing around in the spaceship
	IDLE_WALK=2,	//just walking around as an idle character, ready to take a task
	TASK_WALK=3,	//walking to the target, ready to perform work on it
	TASK_WORK=4,	//working on the task
	TASK_STANDBY=5,	//acknowledging all tasks are completed
	TASK_REPAIR=6,	//completing a repair task
	CHASE_ZOMBIE=7,	//chasing down a zombie
	CHASE_ASSISTANT=8,		//chasing down another employee
	STUNNED=9,		//Stunned, unable to do anything for awhile
	GRAVE_WHACK=10,	//Dude is whacking away at the graves
    STOPPED_MOVING=11, //Dude stopped moving, temporary state, next state entered from here: TASK_WALK;
}
public enum checkButtonState
{
    OFF = 0,
    ON = 1,
    HOVER = 2
}
//Transitions
public enum cutsceneTransitions{
	MOVE=0,
	STILL=1,
	FADE=2
};
public enum eButtonState
{
    NORMAL = 0,
    HOVER = 1,
    CLICK = 2
}
/// <summary>
/// STOP is 0, so a default-initialised direction means no movement; the values match those of
/// walkAnim.
/// </summary>
public enum eDirection{
	STOP=0,
	LEFT=1,
	RIGHT=2,
	UP=3,
	DOWN=4,
}

public enum eFaceStates
{
    NORMAL = 0,
    HAPPY = 1,
    SAD = 2,
}
//Available layers
public enum eInputLayers {
	LOADING=0,			// This layer controls the init and retrieval of save file.
	EXIT=1,				// This layer controls exit dialog when user decides to quit the game.
	OPTIONS=2,			// This layer controls the options popup.
	RELAXEDOPTIONS=3,	// The non-popup option screen.
	TUTORIAL=4,			// The tutorial popup layer
	PAUSE=5,			// Pause meny
    PROFILEDELETE=6,
    PROFILECREATE = 7,
	PROFILE=8,
	UPGRADE=9,			// The upgrade popup layer
	RECAP=10,			// Day attack recap popup layer
    ZOMBIEINFO=11,
    DIALOG=12,
	MINIGAME=13,		// This layer controls day attack
	UI=14,				// This layers controls point and click UI during a level (Experience in relaxed, map in Day attack)
    TUTORIAL_INGAME=15,	//This layer controls tutorial messages in gameplay
	PLAYERUPGRADE=16,	// We are using a player upgrade
	PLAYERITEMUPGRADE=17,	// We are using a player item upgrade
	ASSITANT=18,		// This layer controls the directing of your coworkers.
	STATION=19,			// This layer controls all the stations.
	COLLECTIBLE=20,		// A mini-game
	POWERUPS=21,		// A mini-game
	MAINGAME=22,		// This layer controls the main input during a relaxed level (based on input type, including CLICK_1_USER_DIRECTIONS_ONLY)
	CURSOR=23
};
/// <summary>
/// FACEFIX is -9, outside the run from 0 to 11, so code that assumes values run from 0 up will not
/// reach it.
/// </summary>
public enum eMinigamesType{
    SEAT = 0,
    CASKET = 1,
    ZOMBIFIX = 2,
    SUITUP = 3,
    FORMALIN = 4,
    MAKEUP2=5,
    GRAVE=6,
    TONIC=7,
	FACEFIX=-9,
    FEEDING=8,
    PHOTO=9,
    VOODOO=10,
	/// <summary>
	/// UNDEFINED is 11, not the highest value in declaration order, so new types must not take 11.
	/// </summary>
	UNDEFINED=11
}
public enum eStationType{
	ACTIVITY = 0,		//normal relaxed activity
	MICROGAME = 1		//microgame
};
//Level States
public enum levelState{
	NOT_FINISHED=0,	// Level is not finished
	FINISHED=1,		// Level is finished
	EXPERT=2,		// Level is finished and in expert mode (skilled player)
	PERFECT=3		// Level is finished and in Perfect/Demon mode (unlike ingame demons, this is finished perfectly, completing all challenges.)
};
public enum sceneType{
	INTERIOR=0,
    WHACK=1,
	STONEDEF_A=2,
	STONEDEF_B=3,
	ARRANGE_A=4,
	ARRANGE_B=5,
	DIGGING_A=6,
	DIGGING_B=7,
	UPGRADE=8,
	MAINMENU=9,
}
//Shot types
public enum shotType{
	SINGLE=0,			//single shot
	DUAL=1,				//dual shot
	TRIPLE=2,			//triple shot
	SCATTER=3			//multiple projectiles
};
public enum sliderState
{
    NONE = 0,
    HOVER = 1,
    HELD = 2
}
public enum stageState
{
	ENTRY = 0,
	STARTPOPUP = 1,
	PLAY = 2,
	ENDDELAY = 3,
	ENDPOPUP = 4
}
/// <summary>
/// SEAT_IDLE and AWAITING_HOOK come after ENTER and EXIT and take 3 and 4.
/// </summary>
public enum stationState{
	NONE=0,
	ENTER=1,
	EXIT=2,
    SEAT_IDLE = 3,
    AWAITING_HOOK = 4
};
/// <summary>
/// Values 0 to 10 line up with eMinigamesType from SEAT to VOODOO, except that FACEFIX is -9 there;
/// values 11 and 12 have no mini-game of their own.
/// </summary>
public enum stationType{
	STATION_SEAT=0,
	STATION_CASKET=1,
	STATION_BONE=2,
	STATION_DRESS=3,
	STATION_FORMALIN=4,
	STATION_MAKEUP=5,
	STATION_GRAVE=6,
    STATION_TONIC = 7,
    STATION_FEEDING = 8,
    STATION_PICTURE=9,
    STATION_VOODOO=10,
    STATION_CASKET_CLOSE = 11,
    STATION_CASKET_CLOSE_MONEY = 12,
	/// <summary>
	/// STATION_UNIDENTIFIED is 13, while eMinigamesType puts UNDEFINED at 11, so the two "unknown"
	/// values differ.
	/// </summary>
	STATION_UNIDENTIFIED=13
};
/// <summary>
/// GOAL=2 sits between FINISHED and EXPERT, so EXPERT is 3 here but 2 in levelState.
/// </summary>
public enum townLevelState{
	NOT_FINISHED=0,
	FINISHED=1,
	GOAL=2,
	EXPERT=3,
	UNDEFINED=4
};
public enum tutorialEventType{
	MOUSEDOWN = 0,
	MOUSEUP = 1,
	TIMED = 2,
	MOUSEDOWNUP = 3,
	UPDATE_TEXT = 4,
	BUTTONPRESS=5,
	EVENT_DEPENDENT=6
};

//Window states
public enum windowState {
	ENTER=0,	// We are entering the screen
	NORMAL=1,	// We are in normal state
	LEAVE=2,	// We are leaving the screen
	HIDDEN=3,	// We are hidden (when hidden we shouldn't be blitted and all)
        MOVELEFT = 4,  // moving from one loc tonother (left)
        MOVERIGHT = 5,  // moving from one loc tonother (right)
};
