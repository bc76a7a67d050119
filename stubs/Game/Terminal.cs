// Stand-in for the host game's ship terminal and its node and keyword assets (global namespace).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Video;

public class TerminalNode : ScriptableObject
{
    public string displayText;
    public bool clearPreviousText;
    public int maxCharactersToType;
    public int buyItemIndex;
    public int shipUnlockableID;
    public bool buyUnlockable;
    public string creatureName;
    public int creatureFileID;
    public bool isConfirmationNode;
    public int itemCost;
    public int playSyncedClip;
    public bool overrideOptions;
    public CompatibleNoun[] terminalOptions = new CompatibleNoun[0];
    public VideoClip displayVideo;
    public bool loadImageSlowly;
}

public class TerminalKeyword : ScriptableObject
{
    public string word;
    public TerminalKeyword defaultVerb;
    public CompatibleNoun[] compatibleNouns = new CompatibleNoun[0];
}

public class CompatibleNoun
{
    public TerminalKeyword noun;
    public TerminalNode result;

    public CompatibleNoun(TerminalKeyword noun, TerminalNode result)
    {
        this.noun = noun;
        this.result = result;
    }
}

public class TerminalNodesList : ScriptableObject
{
    public TerminalKeyword[] allKeywords = new TerminalKeyword[0];
}

public class Terminal : MonoBehaviour
{
    public TerminalNodesList terminalNodes;
    public List<TerminalNode> enemyFiles = new List<TerminalNode>();
    public int groupCredits;

    void Awake()
    {
    }

    /// <summary>Fills in a page's text before it is shown; the stand-in shows it as given.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string TextPostProcess(string modifiedDisplayText, TerminalNode node)
    {
        // Placeholders such as [buyableItemsList] stay in the text here, whereas the game's
        // version fills them in.
        return modifiedDisplayText;
    }
}
