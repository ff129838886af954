/*
 * Draws a fading trail of sprite copies behind a reference sprite that moves along a
 * PointInterpolate or BezierInterpolation path. InitializeTrail must run before Update: it finds
 * the interpolator and creates the copies, which Update then places each frame at progressively
 * earlier ratios along the same path.
 */
using UnityEngine;
using System.Collections.Generic;

class Trail : MonoBehaviour{
    private List<Sprite> _sprites = new List<Sprite>();
    private Sprite _reference;

    private Interpolate interp;

    public float distance = 0.01f;
    void Start(){
        
    }
    public void InitializeTrail(int count, Sprite spr,Sprite touse = null){
        // The copies sit just behind the reference in z.
        float lastZ = spr.GetGameObject().transform.localPosition.z - 0.0001f;
        _reference = spr;
        interp  = _reference.GetGameObject().GetComponent<PointInterpolate>();
        if(interp==null){
            interp =_reference.GetGameObject().GetComponent<BezierInterpolation>();
        }
        // The copies use the texture of touse when it is given, otherwise the reference's texture.
        touse = (touse==null ? spr : touse);
        for(int i = 0;i<count;i++){
            Sprite temp = new Sprite();
            temp.InitSprite("trail"+i,touse.GetTexture());
            temp.GetGameObject().transform.parent = spr.GetGameObject().transform;
            Vector2 pos = spr.GetPosition(true);
            temp.SetPosition(pos.x,pos.y,true,true);
            temp.SetZPosition(lastZ);
            _sprites.Add(temp);
        }
    }

    void Update(){
        float ratio = interp.GetRatio();

        for(int i = 0;i<_sprites.Count;i++){

            // The ratio is lowered cumulatively, so copy i trails at the ratio minus
            // (i+1)*distance. With distance 0.01 and ratio 0.5, copy 0 sits at 0.49 and copy 2 at
            // 0.47.
            if(ratio <1){
                ratio-=distance;
            }
            interp.Interpolate(ratio,_sprites[i]);

            float alphaRatio = ((float)_sprites.Count-i)/(float)_sprites.Count;// 5-0/5 => 1,

            float alpha = 0.85f* _reference.GetAlpha()*alphaRatio;
            // Once the path is finished (ratio 1 or more), every copy is hidden.
            alpha = ratio >=1 ? 0f:alpha;
            _sprites[i].SetAlpha(alpha);
        }
    }



	
}
