namespace WorkingHero.Helper
{
    /// <summary>
    /// Action ids kept in player.lastAction.
    /// </summary>
    public static class ActionType
    {
        public const int act_office_task = 16;
    }
}
