/*
 * Holds shared static values: card dimensions, the card value labels, epoch time helpers, and
 * strings for HTTP headers, calls to action and the store page.
 */
using UnityEngine;

public class USConstants : MonoBehaviour
{

	public static float CARD_HEIGHT	    = 889.0f;
	public static float CARD_WIDTH		= 635.0f;
	/// <summary>
	/// Height over width, so 889 / 635 = 1.4.
	/// </summary>
	public static float CARD_ASPECT_RATIO		= (CARD_HEIGHT/CARD_WIDTH);
	public static float CARD_THICKNESS  = 0.002f;

	/// <summary>
	/// Indexed from zero, so index 0 is A and index 12 is K.
	/// </summary>
	public static string[] USSymbol = {"A","2","3","4","5","6","7","8","9","10","J","Q","K"};

    public static int secondsSinceEpoch
    {
        get
        {
            // Elapsed time since the Unix epoch, truncated to whole seconds by the int cast.
            System.TimeSpan ts = (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1));
            return (int)ts.TotalSeconds;
        }
    }

    public static long millisSinceEpoch
    {
        get
        {
            // Same calculation as secondsSinceEpoch, but in milliseconds and held in a long.
            return (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds;
        }
	}

	public static string HTTP_HEADER_CLIENT_TOKEN = "X-Client-Token";
	public static string HTTP_HEADER_ERROR = "X-Error";

	public static string CALL_TO_ACTION_PLAY_STORE_REVIEW = "PLAY_STORE_REVIEW";
	public static string CALL_TO_ACTION_INVITE_FB_FRIENDS = "FB_ANDROID_APP_INVITE";

	public static string PLAY_STORE_URL = "https://play.google.com/store/apps/details?id=za.co.elralix.solitairelounge";

}
