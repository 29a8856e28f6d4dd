/*
 * Declares an empty MonoBehaviour with no fields or behaviour of its own.
 */
using DarkTonic.MasterAudio;
using SWS;
using UnityEngine;


public class AnimatedBoardComponent : MonoBehaviour
{

}
