namespace WorkingHero.Helper
{
    /// <summary>
    /// Holds the office actions' ids, which are kept in player.lastAction.
    /// </summary>
    public class OfficePanelHelper
    {
        public enum OfficeControl
        {
            Sleep = 11,
            Practice = 12,
            Entertaiment = 13,
            WorkRelation = 14,
            Leave = 15
        }
    }
}
