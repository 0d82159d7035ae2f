/*
 * Logs a fixed low-memory notice and ignores the message text.
 */
using UnityEngine;
using System;

public class MessageHandler : MonoBehaviour
{
    public void ReceivedMemoryWarning(string message)
    {
        Debug.Log( "Memory Manager RECEIVED LOW MEMORY WARNING!" );
    }
}
