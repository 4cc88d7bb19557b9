/*
 * Builds one game type entry: labels for name, description, settings and player count, plus a
 * number selector child whose contents get one element per score value. The chosen index is read
 * back through getSettingIndex.
 */
using UnityEngine;
using System.Collections.Generic;


public class GameTypeElement : MonoBehaviour {

    public UILabel gameName;
    public UILabel gameDescription;
    public UILabel gameSettings;
    public UILabel numPlayers;
	public GameObject mSettings;
	public GameObject mSelector;
	public GameObject mSettingContainer;
	public uint mGameTypeId {get; private set;}

    private num_selector mNumSelector;
	private GameObject mScoreOptionsSelector = null;
	private GameObject mContents = null;

	
    public void setup(uint gameTypeId, string name, List<string> description, string settings, List<uint> values)
    {
        this.mGameTypeId = gameTypeId;

        // The selector is created first because addSetting needs both mContents and mNumSelector
        // from it.
        this.mScoreOptionsSelector = NGUITools.AddChild(mSettingContainer, mSelector);
        mContents = this.mScoreOptionsSelector.GetComponent<num_selector>().getContents();
        this.mNumSelector = this.mScoreOptionsSelector.GetComponent<num_selector>();
        setName(name);
        // Description entries 0 and 1 are joined with a space, and entry 2, if present, becomes
        // the upper-cased player text. With fewer than two entries neither label is set.
        if (description.Count >= 2)
        {
            setDescription(description[0] + " " + description[1]);
            if (description.Count > 2)
            {
                setPlayerText(description[2]);
            }
        }
        setSettings(settings);
        foreach(uint val in values)
        {
            addSetting(val);
        }
		// With no values there is nothing to choose, so the selector is hidden.
		if(values.Count == 0)
		{
			mScoreOptionsSelector.SetActive(false);
		}
        // This runs only after every setting has been added, so the selector sets itself up with
        // the full count.
        mScoreOptionsSelector.GetComponent<num_selector>().setup();
    }
    public void setName(string name)
    {
        gameName.text = name;
    }

    public void setPlayerText(string s)
    {
        numPlayers.text = s.ToUpper();
    }

    public void setDescription(string description)
    {
        gameDescription.text = description;
    }

    public void setSettings(string settings)
    {
        gameSettings.text = settings;
    }

	public void addSetting(uint value)
	{
        GameObject setting = NGUITools.AddChild(mContents, mSettings);
        mNumSelector.AddSetting();
		num_element element = setting.GetComponent<num_element>();
        element.Setup(value.ToString());
		
	}
	
	public int getSettingIndex()
    {
        return  mNumSelector.getCurrentIndex();
    }
	
}
