using LucillesJourney.UI;
using TMPro;
using UnityEngine;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>Semantic text styles, chosen by intent rather than raw size.</summary>
    public enum TextStyle
    {
        /// <summary>
        /// Values follow declaration order from zero, and Unity stores enum fields as integers, so
        /// append new styles rather than reorder.
        /// </summary>
        Title,
        Heading,
        Label,
        Button,
        Body,
        BodySmall,
        Meta,
    }
}

namespace LucillesJourney.UI
{
    /// <summary>Backdrop kinds, chosen per presentation.</summary>
    public enum BackdropKind
    {
        Menu,
        Ending,
    }
}
