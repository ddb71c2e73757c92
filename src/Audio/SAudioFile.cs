using System;
using UnityEngine;

namespace Battleship.Audio
{
    /// <summary>
    /// One clip for an EAudioFile; an id listed more than once has variants.
    /// </summary>
    [Serializable]
    public class SAudioFile
    {
        public EAudioFile id;
        public AudioClip Clip;
        public float volume = 1f;
    }
}
