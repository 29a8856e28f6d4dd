/*
 * Plays the win sequence in which a moshling image travels from a board tile to a destination. The
 * destination is either a DIG target given as a scene object or a HOME target given as a board
 * tile. Each SetupForMoshlingWin overload loads the moshling texture from an asset bundle, places
 * the root at the start tile, starts the particles and an Animation clip, and sets IsPlaying. The
 * Anim__ methods carry out the steps of the sequence: they update the dig target box, start the
 * position tween, signal readiness for the win text, and finally hide the image and run the
 * completion callback.
 */
using System;
using UnityEngine;

public class MoshlingCollectionAnimHUD : MonoBehaviour
{
    public UITexture _MoshlingTexture;
    public GameObject _MoshlingRoot;
    public ParticleSystem _particles;

    private enum AnimType
    {
        DIG,
        HOME
    };

    private AnimType _animType;
    /// <summary>
    /// Both callbacks default to empty lambdas, so the Anim__ methods can call them without checks.
    /// A null argument to a setup keeps whatever callback was stored before, not an empty one.
    /// </summary>
    private Action _completeAction = () => {};
    private Action _readyForWinTextAction = () => {};
    private Animation _animation;
    /// <summary>
    /// DIG stores a world position with the "position" property, and HOME stores a local position
    /// with "localPosition". Anim__MoveMoshlingToPlace tweens whichever property is named here.
    /// </summary>
    private Vector3 _moshlingEndPosition = Vector3.zero;
    private string _positionProperty = string.Empty;

    void Start()
    {
        // The Animation component is cached and the moshling stays hidden until a setup call shows
        // it.
        this._animation = GetComponent<Animation>();
        this._MoshlingRoot.SetActive(false);
    }

    /// <summary>
    /// True from either setup until Hide runs, whether through completion or StopAnimation.
    /// </summary>
    public bool IsPlaying { get; private set; }

    /// <summary>
    /// DIG variant: the end point is endPosition's world position, including its z.
    /// </summary>
    public void SetupForMoshlingWin(Moshling moshling, CommonTypes.Vector2Int moshlingStartBoardPos, GameObject endPosition, Action completeAction, Action readyForWinTextAction)
    {
        this._animType = AnimType.DIG;
        this._moshlingEndPosition = endPosition.transform.position;
        this._positionProperty = "position";

        if(completeAction != null)
        {
            this._completeAction = completeAction;
        }

        if(readyForWinTextAction != null)
        {
            this._readyForWinTextAction = readyForWinTextAction;
        }

        //Find image
        string imagePath = string.Format("Textures/Moshlings/{0}", moshling.AssetName);
        // The asset key takes the form "bundle:path". For example, an AssetName of Foo gives
        // "Moshling_Foo:Textures/Moshlings/Foo".
        string expansionName = string.Format("Moshling_{0}", moshling.AssetName);                                    
        _MoshlingTexture.mainTexture = AssetBundleManager.Instance.LoadAsset<Texture>(string.Format("{0}:{1}", expansionName, imagePath));
        
        //Place in start position
        Vector3 startPosition = SingletonBehaviour<GameVisuals>.Instance._GameHUD.GetTilePositionInThisSpace(moshlingStartBoardPos, this.gameObject.transform.parent.gameObject);
        // The start point is converted into the parent's space. Only x and y are taken; the root
        // keeps its own z.
        _MoshlingRoot.transform.localPosition = new Vector3(startPosition.x, startPosition.y, _MoshlingRoot.transform.localPosition.z);
        
        //Show
        this._MoshlingRoot.SetActive(true);
        if (_particles != null ) {
            _particles.Play();
        }
 
        this._animation.Play(DigMoshlingWinAnimation);
        this.IsPlaying = true;
    }

    private string DigMoshlingWinAnimation
    {
        get
        {
            // Landscape uses "MoveMoshlingToDoor_DIG", and portrait or any other orientation uses
            // the "_iPhone" clip.
            switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation)
            {
                case DeviceManager.OrientationType.LANDSCAPE:
                    return "MoveMoshlingToDoor_DIG";
                case DeviceManager.OrientationType.PORTRAIT:
                default:
                    return "MoveMoshlingToDoor_DIG_iPhone";
            }
        }
    }

    /// <summary>
    /// HOME variant: the start and end tiles are both converted into the parent's space and tweened
    /// as localPosition.
    /// </summary>
    public void SetupForMoshlingWin(Moshling moshling, CommonTypes.Vector2Int moshlingStartBoardPos, CommonTypes.Vector2Int moshlingHomeBoardPos, Action completeAction, Action readyForWinTextAction)
    {
        this._animType = AnimType.HOME;

        if(completeAction != null)
        {
            this._completeAction = completeAction;
        }

        if (readyForWinTextAction != null)
        {
            this._readyForWinTextAction = readyForWinTextAction;
        }

        //Find image
        string imagePath = string.Format("Textures/Moshlings/{0}", moshling.AssetName);
        string expansionName = string.Format("Moshling_{0}", moshling.AssetName);
        _MoshlingTexture.mainTexture = AssetBundleManager.Instance.LoadAsset<Texture>(string.Format("{0}:{1}", expansionName, imagePath));

        //Place in start position
        Vector3 startPosition = SingletonBehaviour<GameVisuals>.Instance._GameHUD.GetTilePositionInThisSpace(moshlingStartBoardPos, this.gameObject.transform.parent.gameObject);
        this._moshlingEndPosition = SingletonBehaviour<GameVisuals>.Instance._GameHUD.GetTilePositionInThisSpace(moshlingHomeBoardPos, this.gameObject.transform.parent.gameObject);
        this._positionProperty = "localPosition";

        // The end z is overwritten with the root's current z, so the tween moves only across the
        // board plane.
        this._moshlingEndPosition.z = this._MoshlingRoot.transform.localPosition.z;

        _MoshlingRoot.transform.localPosition = new Vector3(startPosition.x, startPosition.y, _MoshlingRoot.transform.localPosition.z);

        //Show
        this._MoshlingRoot.SetActive(true);
        if (_particles != null ) {
            _particles.Play();
        }

        // HOME plays the same clip in every orientation.
        this._animation.Play("MoveMoshlingToDoor");
        this.IsPlaying = true;
    }

    /// <summary>
    /// Clears only the texture, visibility and IsPlaying; the stored callbacks and positions stay
    /// for the next setup.
    /// </summary>
    private void Hide()
    {
        this._MoshlingTexture.mainTexture = null;
        this._MoshlingRoot.SetActive(false);
        this.IsPlaying = false;
    }

    /// <summary>
    /// Abort path: stops the clip and particles and hides the image without running either
    /// callback.
    /// </summary>
    public void StopAnimation()
    {
        this._animation.Stop();
        if (_particles != null ) {
            _particles.Stop();
        }
        this.Hide();
    }

    //Anim functions //////////////////////////////////

    void Anim__ChangeTargetToDoor()
    {
        // Only DIG changes the target box; HOME does nothing here, and the same holds for
        // Anim__OpenDoor.
        switch (_animType)
        {
            case AnimType.DIG:
                SingletonBehaviour<GameVisuals>.Instance._GameHUD._TargetBox.ChangeDigTargetToDoor();
                break;
        }
    }

    void Anim__MoveMoshlingToPlace(float time)
    {
        // The duration comes from the caller and the easing is QuadIn; the completion handler is
        // empty. The tween is not stored, and StopAnimation does not touch it.
        Go.to(this._MoshlingRoot.transform, time, new GoTweenConfig().vector3Prop(this._positionProperty, this._moshlingEndPosition).setEaseType(GoEaseType.QuadIn).onComplete((obj) =>
                {

                }));
    }

    void Anim__OpenDoor()
    {
        switch (_animType)
        {
            case AnimType.DIG:
                SingletonBehaviour<GameVisuals>.Instance._GameHUD._TargetBox.ChangeDigTargetToOpenDoor();
                break;
        }
    }

    void Anim__ReadyForWin()
    {
        _readyForWinTextAction();
    }

    void Anim__Complete()
    {
        // Hiding first means IsPlaying is already false when the completion callback runs.
        Hide();
        this._completeAction();
        if (_particles != null ) {
            _particles.Stop();
        }
    }
}
