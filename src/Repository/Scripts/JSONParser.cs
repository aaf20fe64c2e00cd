/*
 * Serializable root grouping five data libraries, one field each, in a single object.
 */
using System;

[Serializable]
public class JSONParser
{
    public DataLibrary dataLibrary;
    public WavesLibrary wavesLibrary;
    public GeneralLibrary generalLibrary;
    public UnlocksLibrary unlocksLibrary;
    public SurvivalLibrary survivalLibrary;
}
