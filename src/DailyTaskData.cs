/*
 * Serializable record of one daily task: its type, four integer fields, and constants for task
 * limits.
 */
using System;

[Serializable]
public class DailyTaskData
{
    public const int NEW_TASK_PER_DAY = 2;
    public const int MAX_TASK_COUNT = 5;

    public GameData.DailyTaskInfo.Type Type;
    public const int COMPLETED = -1;
    public int Cntr;
    public int Tg;
    public int QR;
    public int XR;
}
