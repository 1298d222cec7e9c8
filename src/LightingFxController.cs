/*
 * Draws lightning bolts between board positions using the ThunderAndLightning bolt scripts. Each
 * bolt can also send a flow sprite along it with DOTween. PlayBolt and PlaySingleBolt are the
 * entry points: both route through PlayFx and then schedule the object's own destruction two
 * seconds later. PlayFx shifts each bolt's random trigger delay by the caller's delay, so the bolt
 * and its flow sprite start at the same time. Start must run before any PlayFx call, because that
 * is when the baseline delay range is recorded.
 */
using DG.Tweening;
using DigitalRuby.ThunderAndLightning;
using FendaDex;
using UnityEngine;

[ExecuteInEditMode]
public class LightingFxController : PoolableObject
{
    public LightningBoltPrefabScript lightFx1;
    public LightningBoltPrefabScript lightFx2;
    public LightningBoltPrefabScript singleLightFx;

    private RangeOfFloats _defaultDelay;
    public GameObject flowEffectPrefab;
    public float     flowEffectSpeed = 1;
    public int amount = 10;
    public Ease easeType = Ease.InOutExpo;

    void Start()
    {
        // Records lightFx1's delay range as the baseline for every bolt, lightFx2 and
        // singleLightFx included, so later offsets never build on earlier ones.
        _defaultDelay.Minimum = lightFx1.DelayRange.Minimum;
        _defaultDelay.Maximum = lightFx1.DelayRange.Maximum;

    }


    public void Test()
    {
        // Board coordinates -1 and 11 lie one column outside each edge of an 11-column board, so
        // the two bolts span the full row 4 out from its centre column 5.
        var startPos = Match3.VisualBoard.Instance.GetPiecePosition(-1f,4f, 1);
        var endPos = Match3.VisualBoard.Instance.GetPiecePosition(11f, 4f, 1);
        var centerPos = Match3.VisualBoard.Instance.GetPiecePosition(5f, 4f, 1);
        PlayBolt(lightFx1.GlowTintColor, centerPos, startPos, endPos, 0f);

    }

    public void PlayBolt(Color color, Vector3 centerPos, Vector3 endPos, Vector3 endPos2, float delay)
    {
        // play the actual lightning
        if (Vector3.Distance(centerPos, endPos) > 1f) 
        {
            // A bolt is skipped when its endpoint lies within one unit of the centre, for example
            // a piece directly adjacent to the origin.
            PlayFx(lightFx1, color, centerPos, endPos, amount, delay );
        }

        if (Vector3.Distance(centerPos, endPos2) > 1f)
        {
            PlayFx(lightFx2, color, centerPos, endPos2, amount, delay );
        }
        // Invoke looks the method up by name, so DestroyInstance must keep that exact name even
        // though it is private.
        Invoke("DestroyInstance", 2f );
    }

    public void PlaySingleBolt(Color color, Vector3 centerPos, Vector3 endPos, float delay)
    {
        // A single trigger with no flow sprite, unlike PlayBolt, which uses the amount field for
        // the trigger count.
        PlayFx(singleLightFx, color, centerPos, endPos, 1, delay, false );
        Invoke("DestroyInstance", 2f );
    }

    private void PlayFlowEffect( Vector3 startPos, Vector3 endPos, float delay )
    {
        GameObject flowEffect = FendaDex.TPApp.InstanceManager.Instantiate( flowEffectPrefab );
        Transform flowTransform = flowEffect.transform;
        flowTransform.position = startPos;
        // Aligns the sprite's local up axis with the travel direction so the sprite faces the
        // bolt's endpoint.
        flowTransform.up = endPos - startPos;
        float distance = Vector3.Distance( startPos, endPos );
        // Duration scales with distance relative to board width: with boardWidthSize 10 and a
        // 5-unit bolt, the move takes 0.5 seconds.
        float time = distance / Match3.VisualBoard.Instance.boardWidthSize;

        var flowSequence = DOTween.Sequence();

        var posTween = flowTransform.DOMove( endPos, time ).SetEase( easeType );

        flowSequence.Insert( 0, posTween );

        // Move and shrink are both inserted at time 0, so they run in parallel and the sprite
        // reaches zero size as it arrives.
        var scaleTween = flowTransform.DOScale( Vector3.zero, time ).SetEase( Ease.InCubic );

        flowSequence.Insert( 0, scaleTween );

        flowSequence.OnComplete( () =>
        {
            // The flow sprite is removed only when the sequence completes, after its delay plus
            // its travel time.
            FendaDex.TPApp.InstanceManager.Destroy( flowEffect ) ;
        });

        flowSequence.SetDelay( delay );

        flowSequence.Play();

    }

    public void PlayFx( LightningBoltPrefabScript lightning, Color color, Vector3 startPos, Vector3 endPos, int numberOfTriggers, float delay, bool playFlowFx = true )
    {
        lightning.GlowTintColor = color;
        // Adds the caller's delay to both ends of the baseline range; a baseline of 0 to 0.1 with
        // delay 0.5 becomes 0.5 to 0.6.
        lightning.DelayRange.Maximum = _defaultDelay.Maximum + delay;
        lightning.DelayRange.Minimum = _defaultDelay.Minimum + delay;

        Transform destinationTransform = lightning.Destination.transform;

        var seq = DOTween.Sequence();

        for( int i = 0; i < numberOfTriggers; i ++ )
        {
            // Every trigger fires the same bolt between the same two points, so numberOfTriggers
            // sets how many strikes overlap.
            if( i % 2 == 0 )
            {
                lightning.LightningTintColor = color;
            }
            lightning.Trigger( startPos, endPos );
        }

        if( playFlowFx )
        {
            PlayFlowEffect( startPos, endPos, delay );
        }
    }

    private void DestroyInstance()
    {
        TPApp.InstanceManager.Destroy( gameObject );
    }

    public override void Recycle()
    {
    }

    public override void Store()
    {
    }
}
