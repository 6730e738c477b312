namespace LucillesJourney.Core
{
    /// <summary>
    /// The six chapters of the game.
    /// </summary>
    public enum ChapterId
    {
        /// <summary>
        /// None at -1 stays outside the chapters' values 0–5.
        /// </summary>
        None = -1,
        /// <summary>Chapitre 1 — La Vie Ordinaire.</summary>
        OrdinaryLife = 0,
        /// <summary>Chapitre 2 — Au Marche.</summary>
        TheMarket = 1,
        /// <summary>Chapitre 3 — Les Bombardements et la Cachette.</summary>
        BombingAndHiding = 2,
        /// <summary>Chapitre 4 — L'Exode.</summary>
        Displacement = 3,
        /// <summary>Chapitre 5 — Survivre a l'Isolement.</summary>
        Survival = 4,
        /// <summary>Chapitre 6 — Faire Rentrer l'Electricite.</summary>
        SecondChance = 5,
    }
}
