/*
 * Map sound-effect loader whose behaviour comes entirely from LoadableSFX, declared dependent on
 * AUDIO_Master.
 */
using UnityEngine;

[Dependency( typeof( AUDIO_Master ) )]
public class AUDIO_Map : LoadableSFX<AUDIO_Map> { }
