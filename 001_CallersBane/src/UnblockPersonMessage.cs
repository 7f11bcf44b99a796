/*
 * A message that carries the profile name of a person to unblock.
 */
using UnityEngine;
using System.Net.Sockets;

public class UnblockPersonMessage : Message
{
    public string profileName;
    public UnblockPersonMessage()
    {

    }

    public UnblockPersonMessage(string profileName)
    {
        this.profileName = profileName;
    }
}
