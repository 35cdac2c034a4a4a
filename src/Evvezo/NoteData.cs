/*
 * One generated note: its onset in seconds and its MIDI note number.
 */
using System;

namespace Evvezo.Data
{
    [Serializable]
    public class NoteData
    {
        public float timeAppear;
        public int nodeID;
    }
}
