/*
 * World-map sound-effect loader whose behaviour comes entirely from LoadableSFX, declared
 * dependent on AUDIO_Master.
 */
using UnityEngine;

[Dependency( typeof( AUDIO_Master ) )]
public class AUDIO_WorldMap : LoadableSFX<AUDIO_WorldMap> { }
