using UnityEngine;

/// <summary>
/// Explicit values run from 0 to 21 without gaps, so LAST (22) equals the entry count only while
/// that holds. A new achievement takes 22 and LAST moves to 23; skipping or reusing a number breaks
/// the count. Changing an existing value changes which achievement that integer means. The first
/// five form a ladder: satellite tiers 1 to 5 at headquarters levels 9, 15, 20, 30 and 40.
/// </summary>
public enum eAchievements
{
	//Starlord. 
	//Obtained the highest satellite tier of 1, after upgrading the headquarters to Lvl 9 for the first time.
	Starlord = 0,
    
	//Space Tycoon. 
	//Obtained the highest satellite tier of 2, after upgrading the headquarters to Lvl 15 for the first time.
	SpaceTycoon = 1,

	//Demolition Man. 
	//Earned the highest satellite tier of 3, after upgrading the headquarters to Lvl 20 for the first time.
	DemolitionMan = 2,

	//Command & Conquer. 
	//Obtained the highest satellite tier of 4, after upgrading the headquarters to Lvl 30 for the first time.
	CommandAndConquer = 3,
    
	//Invictus. 
	//Obtained the highest satellite tier of 5, after upgrading the headquarters to Lvl 40 for the first time.
	Invictus = 4,

	//War Hammer. 
	//Destroyed 100,000 opponent structure.
	WarHammer = 5 ,

	//Medal of Honor. 
	//5,000 Successful attacks were mounted, with more than 60% destruction rate.
	MedalOfHonor = 6,

	//Stargazer. 
	//Reached 80,000 Quanta.
	Stargazer = 7,

	//Overlord. 
	//Upgraded main structure to Lvl 20 first.
	Overlord = 8,

	//Marauder. 
	//Destroyed 5000 structures.
	Marauder = 9,

	//Carbon Frenzy. 
	//Controlled the Strongholds for 100 minutes
	CarbonFrenzy = 10,

	//RaidOActive. 
	//Completed 10 successful raids.
	RaidOActive = 11,

	//Tech Master. 
	//Upgraded science laboratory to Lvl 20 first.
	TechMaster = 12,

	//Brothers in Arms. 
	//Joined an alliance
	BrothersInArms = 13,


	//The Metal Warrior. 
	//Destroyed 30,000 opponent structures.
	MetalWarrior = 14,

	//Blaze of Glory. 
	//Destroyed 60,000 opponent structures.
	BlazeOfGlory = 15,


	//Blood Honor. 
	//Defeated opponents 1000 times
	BloodHonor = 16, 


	//Architect. 
	//4,000 Successful raids were mounted, without being defeated once.
	Architect = 17, 

	//Unfair Advantage. 
	//Attacked opponents with strength 20% higher.
	UnfairAdvantage = 18,


	//Chain of Command. 
	//Created alliance and became the General.
	ChainOfCommand = 19,

	//Specialist Task.
	WeeklyEvent = 20,

	//Time Trigger.
	DailyTask = 21,

	//Number of achievements
	LAST = 22



}
