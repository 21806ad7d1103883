using System;
using System.Linq;
using UnityEngine;

public partial class CWPlayer : PrefabSingleton<CWPlayer>
{
    /// <summary>
    /// Class for handling the deploying landing pads.
    /// This class can have 0-1 types and 0-[LandingPadLimit] quatity.
    /// </summary>
    public class Troop
    {
        /// <summary>
        /// Mode defines how the player's and pad's troop data is interpreted when playing the research game.
        /// </summary>
        public enum TheoreticalMode
        {
            /// <summary>
            /// Pretends as if the player never played with the troop, full "build amount". Discount will be full amount.
            /// </summary>
            TreatAsLandingPadIsEmpty,

            /// <summary>
            /// Final price of the troop from a clean slate, minus what is still remaining at this time.
            /// </summary>
            RefillIfThereAreSome_GetOnlyAliveCosts,

            /// <summary>
            /// Like RefillIfThereAreSome_GetOnlyAliveCosts but also accounts for any units currently in training, but not complete.
            /// </summary>
            RefillIfThereAreSome_IncludeCurrentlyTraningToo,

            /// <summary>
            /// Includes the unfinished units in discount calculations. If pad is empty then does TreatAsLandingPadIsEmpty.
            /// </summary>
            UseActualTroopCountForDiscount
        }

        /// <summary>
        /// A zero-tick start time means "not loading"; isLoading and checkLoadingFinished both rely
        /// on that sentinel.
        /// </summary>
        public System.DateTime m_loadStartTimeUtc = new System.DateTime(0);
        public System.DateTime m_loadingEnds = new System.DateTime(0);
        /// <summary>
        /// Number of units still in training; the cost and timer in m_multipliedBuildEconomy are
        /// always this amount times the unit's build economy.
        /// </summary>
        public int m_buildAmount = 0;
        public LandingPadComponent m_landingPadComponent = null;
        /// <summary>
        /// Overwritten from game data on every load, so this value only applies before
        /// loadSerializedData runs.
        /// </summary>
        public int m_slotCapacity = 5;
        public int m_landingPadLevel = 0;
        public EconomyData m_multipliedBuildEconomy = null;
        public StoryController.AutoDeployParams m_autoDeployTutorial = null;
        public string m_unitType;
        public int m_unitCount = 0;
        private int m_troopLevel = 0;
        private int m_cachedXpReward = 0;
        public bool m_isLandingPadUpgrading = false;
        public UnitTypeDescriptor m_unitTypeDescriptor = null;

        public int m_level
        {
            get
            {
                return m_troopLevel;
            }
            set
            {
                m_troopLevel = value;
            }
        }

        /// <summary>
        /// This function is for serialization only and doesn't consume resources, train troops or rush.
        /// Makes sure all unit fields are in correct place if the given type is valid, refunds resources for
        /// current troops too.
        /// </summary>
        /// <param name="unitType">The new unit type</param>
        /// <param name="unitCount">How many units of this type we have</param>
        /// <param name="landingPadLevel">What is our landing pad level</param>
        /// <param name="loadStartTimeUtc">When did we start the loading</param>
        /// <param name="loadingTime">When will the loading end</param>
        /// <returns></returns>
        public bool loadSerializedData(string unitType, int unitCount, int landingPadLevel,
            System.DateTime? loadStartTimeUtc = null, System.DateTime? loadingTime = null)
        {
            m_landingPadLevel = landingPadLevel;
            m_isLandingPadUpgrading = false;
            // The limit key is the first letter of the race name plus "_Landing_pad"; an empty
            // race name would make Substring throw.
            var limitType = CWUtil.getRaceName(PrefabSingleton<CWPlayer>.instance.m_playerProfile.race).Substring(0, 1) + "_Landing_pad";
            // Levels below 1 are read as level 1 so that a pad at level 0 still gets a slot limit.
            m_slotCapacity = Singleton<GameData>.instance.getParamInt(limitType, "SlotsLimit", Mathf.Max(1, m_landingPadLevel), 1);

            // An unknown or missing type leaves the pad empty with no timer, and the caller gets
            // false.
            if (string.IsNullOrEmpty(unitType) || Singleton<CWFactory>.instance.getPrefab(unitType, -1, true) == null)
            {
                clearTimer();
                clearTroops();
                return false; 
            }

            setNewTroopsDontRefund(unitType);

            // A missing start time becomes the zero-tick sentinel, so the pad counts as not
            // loading.
            m_loadStartTimeUtc = (loadStartTimeUtc != null ? (System.DateTime)loadStartTimeUtc : new System.DateTime(0));
            m_loadingEnds = (loadingTime != null ? (System.DateTime)loadingTime : new System.DateTime(0));
            m_unitCount = unitCount;
            if (isHero())
            {
                // Heroes are capped at one even if the saved count is higher.
                m_unitCount = Mathf.Min(m_unitCount, 1);
            }

            //Calculate multiplied economy. (Calculate timed build amount to be sure we use all saved info)
            calculateBuildAmount(true);

            //Start timer, but don't update troops from current play time. Finish if needed.
            startLoadingTimer(false);

            // Recomputed here because the XP reward depends on the restored timer span.
            setCachedXpReward();

            return true;
        }

        private void setNewTroopsDontRefund(string troopName)
        {
            clearTroops();
            newTroop(troopName); 
        }

        /// <summary>
        /// Calling this will replace all current troops with new ones of new type,
        /// but does clear timers and doesn't refund your resources either.
        /// Unit type must be valid.
        /// </summary>
        public void newTroop(string unitType)
        {
            m_unitType = unitType;
            m_unitTypeDescriptor = PrefabSingleton<CWPlayer>.instance.getUnitTypeDescriptor(m_unitType);

            resetLevel();
        }

        public void resetLevel()
        {
            if(m_unitTypeDescriptor != null)
                m_level = m_unitTypeDescriptor.m_level;
        }

        public bool hasNoType()
        {
            return string.IsNullOrEmpty(m_unitType);
        }

        public bool isHero()
        {
            if (hasNoType())
                return false;

            return m_unitType.Contains("Hero");
        }

        /// <summary>
        /// Find out how much it would cost and how much troop amount it 
        /// would mean for the given base type, using theCurrentMode You CAN use the given base type even if it's null.
        /// </summary>
        /// <param name="newUnitBaseType"></param>
        /// <param name="theoreticalMode"></param>
        /// <param name="o_buildAmount"></param>
        /// <param name="o_multipliedEconomy"></param>
        /// <returns></returns>
        public bool getTheoreticalMultipliedCost(string newUnitBaseType, out int o_buildAmount, out EconomyData o_multipliedEconomy, TheoreticalMode theoreticalMode)
        {
            var itemData = PrefabSingleton<CWPlayer>.instance.getUnitTypeDescriptor(newUnitBaseType);
            if(itemData == null || itemData.m_buildEconomy == null)
            {
                o_buildAmount = 0;
                o_multipliedEconomy = new EconomyData();
                return false;
            }

            // TreatAsLandingPadIsEmpty and a type change both fall through to the full-pad price
            // below.
            if (newUnitBaseType == m_unitType && theoreticalMode != TheoreticalMode.TreatAsLandingPadIsEmpty)
            {
                if(theoreticalMode == TheoreticalMode.RefillIfThereAreSome_GetOnlyAliveCosts || theoreticalMode == TheoreticalMode.RefillIfThereAreSome_IncludeCurrentlyTraningToo)
                {
                    //Calculate discounted cost. Use either the current unit count or the total unit count?
                    if (theoreticalMode == TheoreticalMode.RefillIfThereAreSome_IncludeCurrentlyTraningToo && isLoading())
                        o_buildAmount = Mathf.Max(0, getMaxUnitCount(m_unitType) - m_unitCount - m_buildAmount);
                    else
                        o_buildAmount = Mathf.Max(0, getMaxUnitCount(m_unitType) - m_unitCount);
                }
                else
                {
                    //Actual unit count and xp multiplier.
                    o_buildAmount = Mathf.Max(0, m_unitCount);
                }
                // This uses the current descriptor, which matches itemData only because the type
                // equals m_unitType here.
                o_multipliedEconomy = EconomyData.multiply(m_unitTypeDescriptor.m_buildEconomy, o_buildAmount);
            }
            else
            {
                //Calculate total cost as it were a pad of new type, or as it were our landingpad was empty to begin with.
                o_buildAmount = getMaxUnitCount(newUnitBaseType);
                // Full capacity of the new type, e.g. 5 slots with 2 slots per unit gives 2 units
                // times the unit cost.
                o_multipliedEconomy = EconomyData.multiply(itemData.m_buildEconomy, o_buildAmount);
            }
            return true;
        }

        public void calculateBuildAmount(bool calculateBuildAmountFromCurrentTimes)
        {
            if (m_unitTypeDescriptor == null || m_unitTypeDescriptor.m_buildEconomy == null)
            {
                m_buildAmount = 0;
                m_multipliedBuildEconomy = new EconomyData();
            }
            else
            { 
                // When the per-unit time is zero, the timed split is skipped so there is no
                // division by zero, and the pad is refilled up to capacity instead.
                if (calculateBuildAmountFromCurrentTimes && m_unitTypeDescriptor.m_buildEconomy.m_timeToFinish != 0)
                {
                    System.DateTime timeNowUtc = System.DateTime.UtcNow;
                    float totalLoadingTimeSeconds = (float)(m_loadingEnds - m_loadStartTimeUtc).TotalSeconds;
                    float alreadyCompletedSeconds = (float)(timeNowUtc - m_loadStartTimeUtc).TotalSeconds;
                    float stillRemainingSeconds = (float)(m_loadingEnds - timeNowUtc).TotalSeconds;
                    // Both spans are clamped to the whole run, so a clock before the start or
                    // after the end can neither create units nor remove them.
                    float completedSecondsClamped = Mathf.Clamp(alreadyCompletedSeconds, 0f, totalLoadingTimeSeconds);
                    float remainingSecondsClamped = Mathf.Clamp(stillRemainingSeconds, 0f, totalLoadingTimeSeconds);

                    // A partly trained unit still counts as in training. For example, with 25 s
                    // left at 10 s per unit, 3 are still building, while 2 were added from the 20
                    // s already completed out of 45 s.
                    m_buildAmount = Mathf.CeilToInt(remainingSecondsClamped / m_unitTypeDescriptor.m_buildEconomy.m_timeToFinish);
                    // This adds to the count already restored, so it must run only once per load,
                    // or finished units would be counted twice.
                    m_unitCount += Mathf.FloorToInt(completedSecondsClamped / m_unitTypeDescriptor.m_buildEconomy.m_timeToFinish);
                }
                else
                {
                    m_buildAmount = Mathf.Max(0, getMaxUnitCount() - m_unitCount);
                }
                if (isHero())
                {
                    m_buildAmount = Mathf.Min(m_buildAmount, 1);  
                }
                applyHardLimits();
                
                m_multipliedBuildEconomy = EconomyData.multiply(m_unitTypeDescriptor.m_buildEconomy, m_buildAmount);
            }
        }

        public int getMaxUnitCount(string unitBaseType)
        {
            if (string.IsNullOrEmpty(unitBaseType))
                return 0;

            var unitType = PrefabSingleton<CWPlayer>.instance.getUnitTypeDescriptor(unitBaseType);
            if (unitType == null)
                return 0;

            // This runs after the null check, so the lookup above uses descriptors as they were
            // before the refresh.
            PrefabSingleton<CWPlayer>.instance.updateUnitTypeDescriptors();

            // A hero type can hold only one unit, whatever the pad currently holds.
            if (unitBaseType.Contains("Hero"))
                return 1;

            if(unitType.m_slotsNeeded != 0)
                return Mathf.FloorToInt(m_slotCapacity / unitType.m_slotsNeeded);
            else
                return 0;
        }

        /// <summary>
        /// With unit count and how many units of type currentUnitBaseType the pad can hold,
        /// it returns the max capacity.
        /// The amount of units per landing pad is either slots/slotsneeded
        /// </summary>
        /// <returns></returns>
        public int getMaxUnitCount()
        {
            return getMaxUnitCount(m_unitType);
        }

        public void clearTroops()
        {
            m_unitType = null;
            m_unitTypeDescriptor = null;
            m_multipliedBuildEconomy = null; 
            m_buildAmount = 0;
            m_unitCount = 0;

            clearTimer();
        }

        /// <summary>
        /// Does nothing, if precondition failed, such as missing camp or trying to add units
        /// to full slots, or raw materials.
        /// </summary>
        /// <returns>True if loading was allowed.</returns>
        public bool load(string newBaseType, bool timedLoading)
        {
            // Passing null keeps the current type; any other type replaces the troops without a
            // refund.
            if (newBaseType != null && (hasNoType() || newBaseType != m_unitType))
                setNewTroopsDontRefund(newBaseType);

            if (hasNoType() || m_unitTypeDescriptor == null || !m_unitTypeDescriptor.isLoadable())
                return false;

            //There is still some units in training.
            if (isLoading() && m_unitCount + m_buildAmount >= getMaxUnitCount())
                return false;

            //Calculate new build amount
            calculateBuildAmount(false);

            if (timedLoading)
            {
                startLoadingTimer(true);
            }
            else
            {
                // An untimed load completes at once; the completion message is shown only if
                // something was built.
                finishLoading(m_buildAmount != 0);
            }

            return true;
        }

        /// <summary>
        /// Add loading time to current timer, or starts new timer (so only start this from an empty troop spot)
        /// Only use this from when you want to start a manual or no timer rush.
        /// Needs check of resources before calling this!
        /// </summary>
        public void startLoadingTimer(bool startFromNow)
        {
            if (hasNoType() || m_multipliedBuildEconomy == null)
                return;

            // A zero total time means nothing is in training, so the timer is cleared, unless a
            // run is already active.
            if (m_multipliedBuildEconomy.m_timeToFinish != 0)
            {
                System.DateTime now = System.DateTime.UtcNow;

                if (startFromNow)
                {
                    //Start new timer and subtract paid remaining times.
                    if (!isLoading())
                    {
                        //We are starting fresh (this function can also be called from a currently loading troop)
                        m_loadStartTimeUtc = now;
                    }

                    //Calculate new ending
                    m_loadingEnds = m_loadStartTimeUtc.AddSeconds(m_multipliedBuildEconomy.m_timeToFinish);

                    updateOtherTimers();
                }
                else
                {
                    //No time changes. Just check is we should have more units available.
                    checkBuildCount();
                }
                
                setCachedXpReward();
            }
            else
            {
                if (!isLoading())
                    clearTimer();
            }

            if (isLoading())
            {
                // Ticks are compared directly, so an end time of exactly now also counts as
                // finished.
                if(m_loadingEnds.Ticks <= System.DateTime.UtcNow.Ticks) //No msec difference allowed, but we don't want to use another DateTime func.
                {
                    //If we loaded units and there is zero time to finish then skip this and finish loading.
                    finishLoading(true);
                }
            }
        }

        public bool isLoading()
        {
            return m_loadStartTimeUtc.Ticks != 0;
        }

        public int calculateRemainingRushQuanta(float remainingSeconds = -999f)
        {
            if (hasNoType() || m_multipliedBuildEconomy == null)
                return 0;

            // -999 is a marker meaning "no value given"; the float default is compared with a
            // double literal, which still matches because -999 is exact in both.
            if (remainingSeconds == -999d)
                remainingSeconds = getSelfRemainingSeconds();

            return m_multipliedBuildEconomy.calculateRemainingRushQuanta(remainingSeconds);
        }

        /// <summary>
        /// How much still remains in the current loading time.
        /// </summary>
        public float getSelfRemainingSeconds()
        {
            return (float)(m_loadingEnds - System.DateTime.UtcNow).TotalSeconds;
        }


        /// <summary>
        /// Rushing will reset the serverside timer value and make slots and troop types available for use.
        /// This will nevertheless delete the current timers to avoid problems with overlapping timer data and rushes.
        /// </summary>
        /// <returns>True only if a timer was reduced</returns>
        public bool reduceTrainingTime(float secondsToReduce)
        {
            bool ret = false;
            if (hasNoType() || !isLoading() || m_isLandingPadUpgrading)
                return ret;

            // Both ends shift by the same amount, so the total span, and with it the cached XP,
            // stays the same.
            m_loadStartTimeUtc = m_loadStartTimeUtc.Subtract(System.TimeSpan.FromSeconds(secondsToReduce));
            m_loadingEnds = m_loadingEnds.Subtract(System.TimeSpan.FromSeconds(secondsToReduce));
            // Keeps the offline timer and the building's display on the new end time.
            updateOtherTimers();

            ret = true;

            return ret;
        }

        /// <summary>
        /// Rushing will reset the serverside timer value and make slots and troop types available for use.
        /// This will nevertheless delete the current timers to avoid problems with overlapping timer data and rushes.
        /// </summary>
        /// <returns>True only if something was purchased</returns>
        public bool rushWithQuanta()
        {
            if (hasNoType() || m_multipliedBuildEconomy == null || !m_multipliedBuildEconomy.canFulfillRemainingRush())
                return false;

            //Statistic value.
            Singleton<GameStats>.instance.AccumlateTroopTimeReceived((int)getSelfRemainingSeconds());

            return m_multipliedBuildEconomy.rush();
        }

        /// <summary>
        /// Did the loading time reach it's max time.
        /// </summary>
        public bool checkLoadingFinished()
        {
            if (m_loadStartTimeUtc.Ticks == 0) //Not started
                return false;
            return System.DateTime.UtcNow >= m_loadingEnds;
        }

        /// <summary>
        /// Check the current delta between now and last value of loading start, and how many troops (and with that how much time)
        /// of total has passed. Do this in rush, timed building check and research phase transition from local to global.
        /// 
        /// Don't update xp figures yet, because they are already calculated in timers and for research.
        /// </summary>
        /// <returns>True if troops were finished and the build amount changed.</returns>
        public bool checkBuildCount()
        {
            if (m_loadStartTimeUtc.Ticks == 0 || m_loadingEnds.Ticks == 0) //Not started
                return false;

            float remainingSeconds = getSelfRemainingSeconds();

            // Units still in training, rounded up, e.g. 11 s left at 5 s per unit means 3.
            int newBuildAmount = System.Math.Max(0, Mathf.CeilToInt(remainingSeconds / m_unitTypeDescriptor.m_buildEconomy.m_timeToFinish));

            var changed = m_buildAmount != newBuildAmount;
            
            //Update unit count and save new remaining in both properties
            if (changed)
            {
                // The drop in the training count moves to the finished count, so their sum stays
                // the same.
                m_unitCount += m_buildAmount - newBuildAmount;
                PrefabSingleton<CWPlayer>.instance.countDailyTask(GameData.DailyTaskInfo.Type.Train_Units, m_buildAmount - newBuildAmount);
                m_buildAmount = newBuildAmount;

                applyHardLimits();

                m_multipliedBuildEconomy = EconomyData.multiply(m_unitTypeDescriptor.m_buildEconomy, m_buildAmount);
            }

            return changed;
        }

        public void cancelLoading()
        {
            if (m_multipliedBuildEconomy == null || !isLoading())
                return;

            //Only refund remaining.
            GameObject landingpadObj = m_landingPadComponent != null ? m_landingPadComponent.gameObject : null;

            //REFUND resources.
            if (m_multipliedBuildEconomy.m_iridium > 0)
            {
                CollectResourceSpawner.spawnCollectResource(eResourceType.Iridium, landingpadObj, m_multipliedBuildEconomy.m_iridium);
            }
            if (m_multipliedBuildEconomy.m_carbon > 0)
            {
                CollectResourceSpawner.spawnCollectResource(eResourceType.Carbon, landingpadObj, m_multipliedBuildEconomy.m_carbon);
            }
            if (m_multipliedBuildEconomy.m_uranium > 0)
            {
                CollectResourceSpawner.spawnCollectResource(eResourceType.Uranium, landingpadObj, m_multipliedBuildEconomy.m_uranium);
            }

            //Refund raw materials. Don't use spawn resource because we can't give resources at home base like this because troops are finished
            //at other scene.
            m_multipliedBuildEconomy.purchase(-1, Resource_Origination.DoNotReport); //Refund things we started loading with, but take the xp also for all time we have worked with it.

            clearTimer();
            m_buildAmount = 0;

            // A null economy, together with the cleared timer, makes repeated calls do nothing.
            m_multipliedBuildEconomy = null;
        }

        /// <summary>
        /// Add player XP and troops. The UI should be updated also.
        /// You can call this to an already finished training in buildingcontroller when disbanding the troops.
        /// The troopcount of the landing pad doesn't change, so respawn.
        /// </summary>
        public void finishLoading(bool showSystemMessage)
        {
            // The reward is taken before the timer is cleared, because setCachedXpReward yields 0
            // once loading stops.
            setCachedXpReward();

            //Do a last count update, because otherwise there might be up to a second difference in troop counts between
            //different clients. But be careful to set the true remaining time as it will end all troops or deny the cancel of the work.
            System.DateTime alreadyCalculatedFinishTime = m_loadingEnds;
            // Ending the run now makes checkBuildCount move every remaining unit into m_unitCount.
            m_loadingEnds = System.DateTime.UtcNow;
            if (alreadyCalculatedFinishTime.Ticks == 0 && !isLoading() && m_buildAmount > 0 && m_unitTypeDescriptor != null && m_unitTypeDescriptor.m_buildEconomy != null)
            {
                // An untimed load has no run to count from, so the whole build amount completes now.
                m_unitCount += m_buildAmount;
                PrefabSingleton<CWPlayer>.instance.countDailyTask(GameData.DailyTaskInfo.Type.Train_Units, m_buildAmount);
                m_cachedXpReward = m_buildAmount * m_unitTypeDescriptor.m_buildEconomy.m_xpReward;
                alreadyCalculatedFinishTime = m_loadingEnds;
            }
            else
                checkBuildCount();

            if (isHero()) //Up to one hero, do that safety check
                m_unitCount = 1;

            //Completion of troops gives xp.
            if (m_multipliedBuildEconomy != null)
            {
                Building researchCenter = null;
                if (Singleton<GameController>.instance.isAtHomeBase())
                {
                    researchCenter = BasicSingleton<Playfield>.instance.getBuildings().Where(x => x != null && x.m_specialBuildingType == Building.eSpecialBuildingType.ResearchCenter).FirstOrDefault();
                }

                // The boost is looked up at the planned end time, not at the moment of completion.
                var xpBoostFactor = Singleton<OfferController>.instance.getXPBoostFactor(alreadyCalculatedFinishTime);
                Singleton<GameStats>.instance.PlayerGetsXP(0, Mathf.RoundToInt(m_cachedXpReward * xpBoostFactor));
                PrefabSingleton<CWPlayer>.instance.addXp(m_cachedXpReward, researchCenter != null ? researchCenter.gameObject: null, false, true, alreadyCalculatedFinishTime);
            }
            else
            {
                Debug.LogErrorFormat("Troop.finishLoading tried to add xp from a null economy, {0}, {1}!", m_landingPadComponent != null ? $"marker index {m_landingPadComponent.m_markerIndex}" : $"no landingpad attached",
                    !string.IsNullOrEmpty(m_unitType) ? m_unitType : $"no unit type");
            }

            clearTimer();
            m_buildAmount = 0;

            m_multipliedBuildEconomy = null;

            if (showSystemMessage)
            {
                SystemMessages.showMessage("Build/_Common/Loading units finished", null, CWUtil.getDisplayName(m_unitType), m_level);
            }

            if (ResourceHUDScreenController.instance)
            {
                ResourceHUDScreenController.instance.setRefresh(false, true);
            }
        }

        private void clearTimer()
        {
            m_loadStartTimeUtc = new System.DateTime(0);
            m_loadingEnds = new System.DateTime(0);
            setCachedXpReward();
        }

        public bool isPartial()
        {
            // A pad with no type never counts as partial.
            return !hasNoType() && m_unitCount < getMaxUnitCount();
        }

        private void applyHardLimits()
        {
            //We want to be able to set everything when in tutorial mode.
            if (Singleton<StoryController>.instance.isInTutorialMode() || hasNoType())
                return;

            int maxUnits = getMaxUnitCount();

            // When capacity is zero, for example an unknown descriptor, nothing is clamped.
            if (maxUnits == 0)
                return;

            //Make sure hard limits (maximum amount) is ok.
            if (m_unitCount > maxUnits || m_unitCount < 0 || m_buildAmount > (maxUnits - m_unitCount) || m_buildAmount < 0)
            {
                string msg = $"Player id {Singleton<CWPlayFab>.instance.PlayFabId} had invalid troops on pad level {m_landingPadLevel}, type {m_unitType}, buildamount " +
                    $"{m_buildAmount}, unitcount {m_unitCount}, max {maxUnits}! Fixing...";
                PSLog.Game.E(msg);
                m_unitCount = Mathf.Clamp(m_unitCount, 0, maxUnits);
                // The count is clamped first, so training can only fill the room that is left.
                m_buildAmount = Mathf.Clamp(m_buildAmount, 0, maxUnits - m_unitCount);
            }
        }
        /// <summary>
        /// Setting the loaded value can be useful if we rely on the value of this the start or end of the loading to not change or is delayed.
        /// Addition to cached EconomyData.
        /// </summary>
        private void setCachedXpReward()
        {
            var loadingTroopsXpValue = 0;

            if(hasNoType() || m_unitTypeDescriptor == null || m_unitTypeDescriptor.m_buildEconomy == null || !isLoading() || m_loadingEnds.Ticks == 0)
            {
                m_cachedXpReward = 0;
            }
            else
            {
                float loadingTotalTime = (float)(m_loadingEnds - m_loadStartTimeUtc).TotalSeconds;
                // XP per unit times the rounded number of units in the whole run, e.g. 30 s at 10
                // s per unit with 4 XP each gives 12.
                loadingTroopsXpValue = Mathf.RoundToInt(loadingTotalTime / m_unitTypeDescriptor.m_buildEconomy.m_timeToFinish) * m_unitTypeDescriptor.m_buildEconomy.m_xpReward;
                m_cachedXpReward = loadingTroopsXpValue;
            }
        }

        public short getSerializedUnitCount()
        {
            if(isLoading())
            {
                System.DateTime timeNowUtc = System.DateTime.UtcNow;
                float totalLoadingTimeSeconds = (float)(m_loadingEnds - m_loadStartTimeUtc).TotalSeconds;
                float alreadyCompletedSeconds = (float)(timeNowUtc - m_loadStartTimeUtc).TotalSeconds;
                float completedSecondsClamped = Mathf.Clamp(alreadyCompletedSeconds, 0f, totalLoadingTimeSeconds);
                int completedBuilds = Mathf.FloorToInt(completedSecondsClamped / m_unitTypeDescriptor.m_buildEconomy.m_timeToFinish);
                // Units finished during this run are subtracted again, because loading will count
                // them from the saved times.
                return (short)(m_unitCount - completedBuilds);
            }

            return (short)m_unitCount;
        }

        private void updateOtherTimers()
        {
            //Starter and serialized offline timers.
            OfflineUpgradeTimer troopTimer = PrefabSingleton<CWPlayer>.instance.m_offlineUpgradeTimers.Where(
                x => x != null &&
                x.m_type == Building.eUpgradeProcessType.LandingPadLoad &&
                x.m_troop == this).FirstOrDefault();

            // Only the first offline timer bound to this troop is updated.
            if (troopTimer != null)
                troopTimer.m_endTime = m_loadingEnds;

            if (m_landingPadComponent != null && m_landingPadComponent.m_building != null)
                m_landingPadComponent.m_building.updateHumanReadableTimer(); //Starter non-serialized timer
        }
    }
}
