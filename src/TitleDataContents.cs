/*
 * Title data fetched at sign-in: the music tracks switched off and whether cross-platform play is
 * switched off for everyone. Empty and false by default.
 */
using System.Collections.Generic;

public class TitleDataContents
{
    public List<string> m_disabledTrackMusicGUIDs = new List<string>();

    public bool m_CrossPlatformDisabled;
}
