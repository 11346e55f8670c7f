// État d'installation d'un jeu sur cette machine.
public enum State
{
    NoNeed,
    NeedUpdate,
    NeedDownload
}
