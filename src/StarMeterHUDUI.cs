/*
 * A star progress bar for a level. SetupWithScoreTargets places three stars along the line between
 * two markers in proportion to their score targets and empties the bar. UpdateWithNewScore then
 * fills the bar toward the third target and fills each star once its target is reached. Setup must
 * run first, because it sets the targets and sprite names.
 */
using UnityEngine;


public class StarMeterHUDUI : MonoBehaviour
{
    public Transform _Star1Container = null;
    public Transform _Star2Container = null;
    public Transform _Star3Container = null;
    
    public UISprite _Star1 = null;
    public UISprite _Star2 = null;
    public UISprite _Star3 = null;

    public Transform _MinMarker = null;
    public Transform _MaxMarker = null;

    public UISprite _StarMeter = null;

    private int _star1Score = 0;
    private int _star2Score = 0;
    private int _star3Score = 0;

    private string EmptyStarSpriteName = string.Empty;
    private string FilledStarSpriteName = string.Empty;

    public void SetupWithScoreTargets(int[] scoreTargets)
    {
        // Sprite names depend on orientation; any orientation other than landscape uses the
        // StarMeter set.
        EmptyStarSpriteName = DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE?"ScoreStarEmpty":"StarMeter_StarEmpty";
        FilledStarSpriteName = DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE?"ScoreStarFilled":"StarMeter_Star";

        // Needs at least three targets, with the third one marking a full bar and used as the
        // divisor below.
        _star1Score = scoreTargets[0];
        _star2Score = scoreTargets[1];
        _star3Score = scoreTargets[2];

        float min = _MinMarker.position.x;
        float max = _MaxMarker.position.x;

        Vector3 position1 = _Star1Container.position;
        // World x grows linearly with the target: with markers at 0 and 300 and targets 1000, 2000
        // and 4000, the stars sit at 75, 150 and 300.
        position1.x = min + (max - min) * _star1Score / _star3Score;
        _Star1Container.position = position1;
        _Star1.spriteName = EmptyStarSpriteName;

        Vector3 position2 = _Star2Container.position;
        position2.x = min + (max - min) * _star2Score / _star3Score;
        _Star2Container.position = position2;
        _Star2.spriteName = EmptyStarSpriteName;

        Vector3 position3 = _Star3Container.position;
        position3.x = max;
        _Star3Container.position = position3;
        _Star3.spriteName = EmptyStarSpriteName;

        _StarMeter.fillAmount = 0;
    }

    public void UpdateWithNewScore(int score)
    {
        // Fraction of the third target, so a score of 3000 out of 4000 gives 0.75. Stars are only
        // ever set to filled here and never emptied again.
        _StarMeter.fillAmount = (float)score/(float)_star3Score;
        
        if(score >= _star1Score)
        {
            _Star1.spriteName = FilledStarSpriteName;
        }

        if(score >= _star2Score)
        {
            _Star2.spriteName = FilledStarSpriteName;
        }

        if(score >= _star3Score)
        {
            _Star3.spriteName = FilledStarSpriteName;
        }
    }
}
