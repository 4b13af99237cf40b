/*
 * Defines an adapter over an achievement backend that checks and unlocks achievements and reads,
 * updates and averages integer and float stats, both local and global. Achievements hook into a
 * controller and can track progress against a stat, with tick values and an unlock value.
 */
using System;
using Steamworks;

interface IAchievementAdapter
{
	bool isUnlocked( string achievementName );

	void unlockAchievement( string achievementName );

	/// <summary>
	/// Int and float overloads come in pairs, so each stat is read and written in one numeric type.
	/// </summary>
	int updateStat( string statName, int value, Stats.StatMode mode );

	float updateStat( string statName, float value, Stats.StatMode mode );

	int getIntStat( string statName );

	float getFloatStat( string statName );

	/// <summary>
	/// Global stats come back widened to Int64 and double.
	/// </summary>
	Int64 getGlobalIntStat( string statName );

	double getGlobalFloatStat( string statName );

	int updateProgress( IProgressableAchievement progressableAchievement, int value, Stats.StatMode mode );

	float updateProgress( IProgressableAchievement progressableAchievement, float value, Stats.StatMode mode );

	/// <summary>
	/// Averaging by stat name takes an optional span that defaults to 0f when omitted.
	/// </summary>
	int updateAvg( string statName, int value, float span = 0f );

	float updateAvg( string statName, float value, float span = 0f );

	int updateAvg( IProgressableAchievement progressableAchievement, int value );

	float updateAvg( IProgressableAchievement progressableAchievement, float value );
}
public interface IUnlockableAchievement : ISerialized
{
	AchievementController achievementController { get; set; }

	string name { get; }

	void initialize();

	void deInitialize();
}
public interface IProgressableAchievement : IUnlockableAchievement, ISerialized
{
	string statName { get; }

	uint[] getProgressTicks();

	uint getAchievementUnlockValue();
}
