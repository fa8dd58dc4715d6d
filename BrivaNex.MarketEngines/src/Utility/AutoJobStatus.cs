namespace BrivaNex.Utility
{
    /// <summary>
    /// 自动任务状态。市场代理用 NotStarted/Pause，市场区用 Init/Paused，同一状态同一个值；
    /// Init 是缺省值，未赋值的 MarketArea.Status 即为 Init。
    /// </summary>
    public enum AutoJobStatus
    {
        Init = 0,
        NotStarted = Init,
        Running,
        Pause,
        Paused = Pause,
        Stopping,
        Stopped
    }
}
