/*
 * Scene sound-effect loader whose behaviour comes entirely from LoadableSFX, declared dependent on
 * AUDIO_Master.
 */
using UnityEngine;

[Dependency( typeof( AUDIO_Master ) )]
public class AUDIO_Game : LoadableSFX< AUDIO_Game > { }
