namespace TelleDex.DataModel.ContestData
{
    /// <summary>
    /// Contest kinds by the server's ContestTypeID.
    /// </summary>
    public enum ContestType
    {
        Classic = 1,
        Best = 2,
        Team = 3
    }
}
