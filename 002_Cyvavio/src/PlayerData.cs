/*
 * Plain container for one game player's identity, type, commander, avatar, bundle version, group
 * and connection state. Its ToString writes every field on one line, each after its label, for log
 * output.
 */
using System;
using System.Text;
using UnityEngine;

public class PlayerData
{
    public byte GamePlayerId;
    public GamePlayerType PlayerType;
    public uint CommanderId;
    public string PlayerName;
    public String BundleVersion;
    public string GroupId;
    public PlayerConnectionState ConnectionState;
    public uint AvatarId;


    public override string ToString()
    {
        StringBuilder ret = new StringBuilder();
        ret.Append("PlayerData ToString");
        // Fields are appended as they are, so a null string shows as empty text after its label.
        ret.Append(" GamePlayerId: " + GamePlayerId);
        ret.Append(" GamePlayerType: " + PlayerType);
        ret.Append(" CommanderId: " + CommanderId);
        ret.Append(" PlayerName: " + PlayerName);
        ret.Append(" BundleVersion: " + BundleVersion);
        ret.Append(" GroupId: " + GroupId);
        ret.Append(" PlayerConnectionState: " + ConnectionState);
        ret.Append(" AvatarId: " + AvatarId);

        return ret.ToString();
    }
}
