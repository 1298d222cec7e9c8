namespace FendaDex
{
    public enum TPCreditType
    {
        playerLives,
        playerSC,
        playerShells,
        SC
    }
}
