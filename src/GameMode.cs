// Basic: normal play with the shield. Trial: the marathon, all 40 levels of a world in one run.
public enum GameMode { Basic, Trial }
