/*
 * Enum telling Steam and non-Steam game lists apart; Steam is 1, so NonSteam is implicitly 2.
 */
using System.Runtime.CompilerServices;


namespace CpuCores.Steam {
    public enum GameListType {

        Steam = 1,

        NonSteam,
    }
}
