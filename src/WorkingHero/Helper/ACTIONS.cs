namespace WorkingHero.Helper
{
    /// <summary>
    /// Action ids kept in player.lastAction.
    /// </summary>
    public enum ACTIONS
    {
        TravelToDistrict = 21
    }
}
