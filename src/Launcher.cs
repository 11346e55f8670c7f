// Importée par « using static Launcher; » : aucun membre n'est utilisé pour l'instant.
public static class Launcher
{
}
