/*
 * Holds references to song title and artist labels, play and pause buttons, and a scrub bar, and
 * adds no behaviour of its own.
 */
using UnityEngine;

public class popup_Jukebox : UIDialog 
{
    public UILabel songTitleLabel;
    public UILabel songArtistLabel;

    public GameObject pauseButton;
    public GameObject playButton;

    public UIProgressBar scrubBar;
}
