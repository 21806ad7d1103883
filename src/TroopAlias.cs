// The landing-pad troop is declared inside CWPlayer (CWPlayer.Troop); many scripts name it just
// Troop.
global using Troop = CWPlayer.Troop;
