/*
 * Routes finger input from InputManager to three jobs: picking buildings, moving the picked
 * building in Editor mode, and deploying a chosen troop or weaponry in Combat and Free. The tap,
 * drag and finger-up handlers are added in OnEnable or prepare and removed in OnDisable, and each
 * ignores input until acceptsInput passes and the screen point maps to the ground. A move keeps
 * its state in the selected building, the moving flag, the finger id, the lift position and the
 * grab offset. A drag lifts the building, later drags from the same finger snap it over cells, and
 * finger up either commits the move or puts the building back. Set mode before calling prepare,
 * because prepare starts a battle for Combat or Replay.
 */
using System;
using UnityEngine;

/// <summary>
/// The player's hand on the playfield. Its mode says what the playfield is for: building at the
/// home base (Editor), looking at another base (Scout), a battle (Combat), watching a recorded
/// battle (Replay) or freestyle play (Free). Taps select buildings, or in a battle deploy the
/// selected troop or weaponry; in the editor a drag that starts on the selected building lifts it
/// and moves it over the cells, and lifting the finger drops it.
/// </summary>
public class PlayfieldPlayerController : BasicSingleton<PlayfieldPlayerController>
{
    public enum Mode
    {
        Editor,
        Scout,
        Combat,
        Replay,
        Free,
    }

    /// <summary>
    /// Both events pass the building transform's world position. Lifted fires when a drag lifts the
    /// building; Dropped fires only on a dropSelectedBuilding(true) call, which only onFingerUp
    /// makes.
    /// </summary>
    public static event Action<Vector3> BuildingIsDropped;
    public static event Action<Vector3> BuildingIsLifted;

    /// <summary>
    /// May be left unset in the scene; the selector property then looks for it among the children,
    /// inactive ones included, and keeps what it finds here.
    /// </summary>
    public BuildingSelector m_buildingSelector;

    Mode m_mode = Mode.Editor;
    Mode m_prevMode = Mode.Editor;
    Building m_selected;
    bool m_moving;
    /// <summary>
    /// Only this finger moves or drops the lifted building; drags and finger-ups from other fingers
    /// are ignored.
    /// </summary>
    int m_movingFingerId;
    /// <summary>
    /// The building's position when lifted; an invalid drop restores it, and comparing against it
    /// decides whether a move is committed.
    /// </summary>
    Vector2 m_liftPosition;
    /// <summary>
    /// Building position minus the ground point where the drag began, so the building keeps its
    /// place under the finger. Example: building at (10,10), drag begun at (11,12) gives (-1,-2);
    /// the finger at (15,15) then aims at (14,13) before snapping.
    /// </summary>
    Vector2 m_grabOffset;
    /// <summary>
    /// -1 means nothing chosen; the same holds for the weaponry index below.
    /// </summary>
    int m_selectedTroopIndex = -1;
    int m_selectedWeaponryIndex = -1;
    bool m_subscribed;

    public Mode mode
    {
        get { return m_mode; }
        set
        {
            // Only a real change drops and deselects. The drop must come first: deselectBuilding
            // clears m_moving, so the drop would otherwise return early and leave the building at
            // an unchecked spot.
            if (value != m_mode)
            {
                dropSelectedBuilding(false);
                deselectBuilding();
            }
            // This runs even when the mode does not change, so setting the same mode twice makes
            // prevMode equal mode.
            m_prevMode = m_mode;
            m_mode = value;
        }
    }

    public Mode prevMode
    {
        get { return m_prevMode; }
    }

    public Building selectedBuilding
    {
        get { return m_selected != null ? m_selected : null; }
    }

    public bool movingSelectedBuilding
    {
        get { return m_moving && m_selected != null; }
    }

    /// <summary>
    /// The playfield is only looked at, not fought on: the home base or a scouted base.
    /// </summary>
    public bool isPeeking()
    {
        return m_mode == Mode.Editor || m_mode == Mode.Scout;
    }

    void OnEnable()
    {
        subscribe();
    }

    void OnDisable()
    {
        // m_subscribed keeps the handlers from being removed twice, and subscribe from adding them
        // twice.
        if (m_subscribed)
        {
            InputManager.m_onFingerTapCB -= onFingerTap;
            InputManager.m_onFingerDragCB -= onFingerDrag;
            InputManager.m_onFingerUpCB -= onFingerUp;
            m_subscribed = false;
        }
        // No events fire here; a building lifted at disable goes back to its lift spot if it does
        // not fit there.
        dropSelectedBuilding(false);
    }

    void subscribe()
    {
        if (!m_subscribed)
        {
            InputManager.m_onFingerTapCB += onFingerTap;
            InputManager.m_onFingerDragCB += onFingerDrag;
            InputManager.m_onFingerUpCB += onFingerUp;
            m_subscribed = true;
        }
    }

    /// <summary>
    /// Readies the controller for the mode just set: nothing selected or lifted, no troop or
    /// weaponry chosen.
    /// </summary>
    public void prepare()
    {
        subscribe();
        dropSelectedBuilding(false);
        deselectBuilding();
        m_selectedTroopIndex = -1;
        m_selectedWeaponryIndex = -1;
        if (BasicSingleton<InputManager>.isCreated())
        {
            BasicSingleton<InputManager>.instance.reset();
        }
        if (Playfield.isCreated())
        {
            Playfield.instance.setDropzonesVisible(false);
        }
        // Free mode, or any freestyle game, starts no battle.
        if ((m_mode == Mode.Combat || m_mode == Mode.Replay) && !Singleton<GameController>.instance.isFreestyle())
        {
            PrefabSingleton<BattleController>.instance.startBattle();
        }
    }

    #region selection

    BuildingSelector selector
    {
        get
        {
            if (m_buildingSelector == null)
            {
                m_buildingSelector = GetComponentInChildren<BuildingSelector>(true);
            }
            return m_buildingSelector;
        }
    }

    public void selectBuilding(Building b)
    {
        // Selecting the selected building again changes nothing, so the selector is not reset.
        if (b == m_selected)
        {
            return;
        }
        // The previous building is hidden first; passing null therefore leaves nothing selected.
        deselectBuilding();
        if (b == null)
        {
            return;
        }
        m_selected = b;
        b.isSelected = true;
        BuildingSelector s = selector;
        // The selector shows only for buildings that have a playfield obstacle, and only if it has
        // a Grid_Decal child; otherwise the building is selected without it.
        if (s != null && b.m_playfieldObstacle != null && s.transform.Find("Grid_Decal") != null)
        {
            s.set(b);
            s.selectionState = isSelectedPosValid() ? BuildingSelector.SelectionState.Normal : BuildingSelector.SelectionState.Invalid;
        }
    }

    public void deselectBuilding()
    {
        if (m_selected == null)
        {
            m_selected = null;
            return;
        }
        Building b = m_selected;
        // m_moving is cleared without putting the building back, which is why the mode setter and
        // prepare drop it first.
        m_moving = false;
        m_selected = null;
        b.isSelected = false;
        BuildingSelector s = selector;
        if (s != null && s.gameObject.activeSelf)
        {
            s.hide(b);
        }
    }

    bool isSelectedPosValid()
    {
        // With no selection or no playfield, the position counts as valid.
        return m_selected == null || !Playfield.isCreated() || Playfield.instance.isBuildingPosValid(m_selected, m_selected.position);
    }

    #endregion

    #region moving buildings

    bool canMoveSelected()
    {
        return m_mode == Mode.Editor && m_selected != null && m_selected.isMoveable && m_selected.isAlive;
    }

    void liftSelectedBuilding(FingerInput finger, Vector2 grabPoint)
    {
        m_moving = true;
        m_movingFingerId = finger.m_fingerId;
        m_liftPosition = m_selected.position;
        m_grabOffset = m_selected.position - grabPoint;
        BuildingSelector s = selector;
        if (s != null && s.gameObject.activeSelf)
        {
            s.showBuildingGrid(true);
            s.showMoveArrows(true);
        }
        if (BuildingIsLifted != null)
        {
            BuildingIsLifted(m_selected.transform.position);
        }
    }

    void moveSelectedBuilding(Vector2 groundPoint)
    {
        Playfield playfield = Playfield.instance;
        // Snaps the offset point to a cell. The position is set only when the snapped cell differs
        // from the current one.
        Vector2 target = playfield.snapPosition(m_selected, groundPoint + m_grabOffset);
        if (target != m_selected.position)
        {
            playfield.setBuildingPosition(m_selected, target);
        }
        BuildingSelector s = selector;
        if (s != null && s.gameObject.activeSelf)
        {
            // Refreshed on every drag step, so the selector reads Invalid while the building sits
            // over cells where it does not fit.
            s.selectionState = isSelectedPosValid() ? BuildingSelector.SelectionState.Normal : BuildingSelector.SelectionState.Invalid;
        }
    }

    /// <summary>
    /// Puts down a lifted building: where it is when it fits (or when it is a purchase still
    /// being placed), else back where it was lifted. fireEvents sends BuildingIsDropped.
    /// </summary>
    public void dropSelectedBuilding(bool fireEvents)
    {
        if (!m_moving)
        {
            return;
        }
        // Cleared before the checks below, so a drop with no building or no playfield still ends
        // the move.
        m_moving = false;
        if (m_selected == null || !Playfield.isCreated())
        {
            return;
        }
        Playfield playfield = Playfield.instance;
        // A building not yet bought stays wherever it was dropped and is never committed through
        // moveBuilding.
        bool isPurchase = m_selected.m_upgradeTypeInProgess == Building.eUpgradeProcessType.NotBoughtYet;
        // Three outcomes: an invalid spot sends the building back to its lift position; a valid
        // new spot commits it with moveBuilding and sends PlayerInteraction; an unchanged spot, or
        // a purchase, does nothing more.
        if (!isSelectedPosValid() && !isPurchase)
        {
            playfield.setBuildingPosition(m_selected, m_liftPosition);
        }
        else if (m_selected.position != m_liftPosition && !isPurchase)
        {
            playfield.moveBuilding(m_selected, m_selected.position);
            MessageDispatcher.sendMessage(PendingEconomyOperation.PlayerInteraction);
        }
        BuildingSelector s = selector;
        if (s != null && s.gameObject.activeSelf)
        {
            s.showBuildingGrid(false);
            s.showMoveArrows(false);
            // Computed after any revert, so the state matches the building's final spot.
            s.selectionState = isSelectedPosValid() ? BuildingSelector.SelectionState.Normal : BuildingSelector.SelectionState.Invalid;
        }
        // The mode setter, prepare and OnDisable pass false, so only a finger-up drop fires this
        // event.
        if (fireEvents && BuildingIsDropped != null)
        {
            BuildingIsDropped(m_selected.transform.position);
        }
    }

    #endregion

    #region input

    bool groundPoint(Vector2 screenPoint, out Vector2 point)
    {
        point = Vector2.zero;
        // Without a camera controller or camera, the point stays zero and the caller drops the
        // input.
        if (!BasicSingleton<PlayfieldCameraController>.isCreated() || BasicSingleton<PlayfieldCameraController>.instance.getCamera() == null)
        {
            return false;
        }
        point = BasicSingleton<PlayfieldCameraController>.instance.getWorldPoint(screenPoint);
        return true;
    }

    bool acceptsInput()
    {
        return isActiveAndEnabled && Playfield.isCreated() && Playfield.instance.isPlayfieldReady();
    }

    void onFingerTap(FingerInput finger)
    {
        Vector2 point;
        // Taps over the GUI never reach the playfield.
        if (!acceptsInput() || finger.IsOverGui || !groundPoint(finger.m_screenPosition, out point))
        {
            return;
        }

        switch (m_mode)
        {
            case Mode.Editor:
            case Mode.Scout:
            case Mode.Replay:
                Building hit = Playfield.instance.findBuildingOnGrid(point);
                if (hit != null)
                {
                    selectBuilding(hit);
                }
                else if (m_selected != null && m_selected.m_upgradeTypeInProgess != Building.eUpgradeProcessType.NotBoughtYet)
                {
                    deselectBuilding();
                }
                break;
            case Mode.Combat:
            case Mode.Free:
                deployAt(point);
                break;
        }
    }

    void deployAt(Vector2 point)
    {
        if (!Singleton<GameController>.isCreated())
        {
            return;
        }
        GameCommandProcessor gcp = Singleton<GameController>.instance.gcp;
        // Only a deploy that the energy pays for is recorded: a replay lets every recorded one through.
        BattleController battle = PrefabSingleton<BattleController>.instance;
        // Weaponry comes before a troop. Its index is cleared after every tap, whether or not it
        // was affordable, so one tap fires it once. The troop index is kept, so each later tap
        // deploys that troop again.
        if (m_selectedWeaponryIndex >= 0)
        {
            // The camera's position serves as the weaponry's start point.
            Vector3 startPos = BasicSingleton<PlayfieldCameraController>.instance.getCamera().transform.position;
            if (battle.canAfford(battle.getWeaponryDeployCost(m_selectedWeaponryIndex)))
                gcp.deployWeaponry(m_selectedWeaponryIndex, point, startPos);
            m_selectedWeaponryIndex = -1;
        }
        else if (m_selectedTroopIndex >= 0)
        {
            BattleTroop troop = battle.getTroop(m_selectedTroopIndex);
            if (troop != null && battle.canAfford(troop.getDeployCost()))
                gcp.deployTroop(m_selectedTroopIndex, point);
        }
    }

    void onFingerDrag(FingerInput finger)
    {
        Vector2 point;
        if (!acceptsInput() || !groundPoint(finger.m_screenPosition, out point))
        {
            return;
        }
        if (!m_moving)
        {
            Vector2 start;
            // Lifting needs all of these: a real drag, a start not over the GUI, Editor mode with
            // a moveable, living selection, and a start point that maps to the ground.
            if (!finger.m_isDrag || finger.IsOverGui || !canMoveSelected() || !groundPoint(finger.m_startScreenPosition, out start))
            {
                return;
            }
            // The drag's start point is tested, not its current point, so a drag begun off the
            // selected building never lifts it, even if it passes over it.
            if (Playfield.instance.findBuildingOnGrid(start) != m_selected)
            {
                return;
            }
            liftSelectedBuilding(finger, start);
        }
        // The drag that lifts the building also moves it in this same call.
        if (m_moving && finger.m_fingerId == m_movingFingerId && m_selected != null)
        {
            moveSelectedBuilding(point);
        }
    }

    void onFingerUp(FingerInput finger)
    {
        if (m_moving && finger.m_fingerId == m_movingFingerId)
        {
            dropSelectedBuilding(true);
        }
    }

    #endregion

    #region battle

    public int getSelectedTroopIndex()
    {
        return m_selectedTroopIndex;
    }

    public int getSelectedWeaponryIndex()
    {
        return m_selectedWeaponryIndex;
    }

    /// <summary>
    /// The troop of a battle button is chosen (by the player or automatically); the next tap
    /// deploys it. Drop zones show while a troop is chosen.
    /// </summary>
    public void onTroopSelected(int troopIndex, bool autoSelected)
    {
        m_selectedTroopIndex = troopIndex;
        // Choosing a troop clears any chosen weaponry. Drop zones show only in Combat or Free
        // while the index is 0 or more; -1 hides them.
        m_selectedWeaponryIndex = -1;
        if (Playfield.isCreated() && (m_mode == Mode.Combat || m_mode == Mode.Free))
        {
            Playfield.instance.setDropzonesVisible(troopIndex >= 0);
        }
    }

    /// <summary>
    /// A weaponry is chosen; the next tap fires it there.
    /// </summary>
    public void onWeaponrySelected(int weaponryIndex)
    {
        // The troop index is kept. Once the weaponry fires, the next tap deploys that troop again.
        m_selectedWeaponryIndex = weaponryIndex;
        if (Playfield.isCreated())
        {
            Playfield.instance.setDropzonesVisible(false);
        }
    }

    public void onEndBattleClicked()
    {
        if (m_mode != Mode.Combat || !Singleton<GameController>.isCreated())
        {
            return;
        }
        // Both choices are cleared before the battle ends, so a later tap deploys nothing.
        m_selectedTroopIndex = -1;
        m_selectedWeaponryIndex = -1;
        if (Playfield.isCreated())
        {
            Playfield.instance.setDropzonesVisible(false);
        }
        Singleton<GameController>.instance.gcp.endBattle();
    }

    #endregion
}
