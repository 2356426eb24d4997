/*
 * Enumerates five named game states, none given an explicit value.
 */
using UnityEngine;

public enum State
{
    MENU,
    NIVEAU,
    PARAMETRES,
    NIVEAUX,
    CONTROLES
}
