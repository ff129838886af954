/*
 * Wraps one or more legacy GUIText elements so they act as a single label. NormalText creates one
 * element, while TextWithOutline stacks six copies of the same font prefab: the first sits at the
 * base position and the rest are nudged by _offset pixels around it. Every setter loops over
 * _guiTexts so text, color, position, alignment and visibility stay in step, while _guiText is the
 * one element used for measuring, wrapping and resizing. Widths and positions are multiplied by
 * ConsVariable._ScaleX and _ScaleY on the way in and divided by them on the way out.
 */
using UnityEngine;
using System.Collections.Generic;

public class Text{
    

    /// <summary>
    /// Root object. NormalText reuses it on later calls, and TextWithOutline sets it to the first
    /// copy it creates.
    /// </summary>
    private GameObject _textGameObject;
    public GUIText _guiText;
    /// <summary>
    /// Every element this label drives. Index 0 is the base element; in outline mode, entries 1 to
    /// 5 are the offset copies.
    /// </summary>
    public List<GUIText> _guiTexts = new List<GUIText>();

    public float _width;
    public float _height;
    private TextWrapMode _wrapMode;
    /// <summary>
    /// Stored already scaled: 100 passed with _ScaleX 1.5 becomes 150 screen pixels, the limit used
    /// for wrapping and resizing.
    /// </summary>
    public int _maxWidth;
 
    /// <summary>
    /// Pixel distance of each outline copy from the base element, applied in SetPosition(x, y).
    /// </summary>
    public float _offset = 1;

    public void NormalText(string text, GameObject parent, string font= "FontChizz28", TextWrapMode wrapMode = TextWrapMode.NONE, int maxWidth = 100){
        
        string name = parent.name;
        
        _wrapMode = wrapMode;
        _maxWidth = (int)((float)maxWidth *ConsVariable._ScaleX);

        // A font argument without "Font" in it is taken as the object name instead, and the
        // default font is used.
        if(!font.Contains("Font")){
            name = font;
            font = "FontChizz28";
        }
        font = AdjustFont(font);
        // The prefab is instantiated only when no root exists yet; a later call reuses the
        // existing object.
        if(_textGameObject ==null){
            _textGameObject = (GameObject)Object.Instantiate(Singleton.GetInstance()._prefabManager.GetPrefab("Prefab/"+font),Vector3.zero,Quaternion.identity);
        }
        if(parent!=null){
            _textGameObject.transform.parent = parent.transform;
            _textGameObject.name ="text"+name;
            
        }
                       
        
        _guiText = _textGameObject.GetComponent<GUIText>();
        _guiTexts.Add(_guiText);
        

        SetText(text,ConsVariable.lightyellow);

    }
    public void DestroyText(){
        foreach(GUIText obj in _guiTexts){
            Object.Destroy(obj.gameObject);
        }
        _guiTexts.Clear();

        Object.Destroy(_textGameObject);
    }

    /// <summary>
    /// On any scaled screen, the last two characters must be the point size, and it is lowered by
    /// 4: "FontChizz28" becomes "FontChizz24". At a combined scale of 1 the name is returned
    /// unchanged. A name that does not end in two digits makes int.Parse throw.
    /// </summary>
    public string AdjustFont(string font){
        float scaleMul = ConsVariable._ScaleX*ConsVariable._ScaleY;
        if(scaleMul !=1){
             
            int fontSize = int.Parse(font.Substring(font.Length-2,2));
            fontSize-=4;
            font = font.Substring(0,font.Length-2) + fontSize;
        }
        return font;
    }

    public void TextWithOutline(string text, GameObject parent, string font= "FontChizz28", TextWrapMode wrapMode = TextWrapMode.NONE, int maxWidth = 100,float offset = 1){
        
        _wrapMode = wrapMode;
        _maxWidth = (int)((float)(maxWidth) *ConsVariable._ScaleX);
        _offset = offset;

        string name = parent.name;
        if(!font.Contains("Font")){
            name = font;
            font = "FontChizz28";
        }

        font = AdjustFont(font);
        string fontFinal = font.Substring(font.Length-2,2);
        // At full scale with the default offset, a font size above 28 doubles the outline
        // distance: "FontChizz32" gives an _offset of 2.
        if(int.Parse(fontFinal) > 28 && ConsVariable._ScaleX >= 1&& offset == 1){
            _offset =2;
        }
        // Creates six copies, indices 0 to 5. The first becomes both _textGameObject and _guiText.
        for(int i = 0;i<=5;i++){
            GameObject temp = (GameObject)Object.Instantiate(Singleton.GetInstance()._prefabManager.GetPrefab("Prefab/"+font),Vector3.zero,Quaternion.identity);
            if(parent!=null){
                temp.transform.parent = parent.transform;
                temp.name ="text"+name+""+i;
            }
            if(_textGameObject ==null){
                _textGameObject = temp;
            }                        
            GUIText tempText = temp.GetComponent<GUIText>();
            _guiTexts.Add(tempText);
            if(_guiText == null)
                _guiText = tempText;
        }
        
        // SetColor gives index 0 the first color and every copy the second.
        SetText(text,ConsVariable.darkbrown,ConsVariable.lightyellow);

    }

    public GameObject GetGameObject(){
        return _textGameObject;
    }

    public void SetText(string text, Color color){
        SetText(text);
        SetColor(color);
    }
    public void SetText(string text){
        for(int i = 0;i<_guiTexts.Count;i++){
            _guiTexts[i].text = text;
        }
    }

    /// <summary>
    /// Only NEWLINE and RESIZE act; with NONE the text is set as is. Wrapping runs before the text
    /// is assigned and resizing runs after it, because resizing measures the rendered text.
    /// </summary>
    public void SetTextWithResize(string text){
        if(_wrapMode == TextWrapMode.NEWLINE){
            text = WrapText(text,_guiText,_maxWidth);
        }
        for(int i = 0;i<_guiTexts.Count;i++){
            _guiTexts[i].text = text;
        }
        if(_wrapMode == TextWrapMode.RESIZE){
            ResizeText(_maxWidth);

        }
    }

    public void SetText(string text, Color color, Color color2){
        SetText(text);
        SetColor(color,color2);
    }

    public void SetColor(Color color){
        for(int i = 0;i<_guiTexts.Count;i++){
            _guiTexts[i].material.color = Utils.changeColor(_guiTexts[i].material.color, color.r, color.g, color.b, color.a);
        }
    }
    public void SetColor(Color color, Color color2){
        for(int i = 0;i<_guiTexts.Count;i++){
            if(i== 0){
                _guiTexts[i].material.color = Utils.changeColor(_guiTexts[i].material.color, color.r, color.g, color.b, color.a);
            }else{
                _guiTexts[i].material.color = Utils.changeColor(_guiTexts[i].material.color, color2.r, color2.g, color2.b, color2.a);
            }
        }
    }

    public void SetVisible(bool val){
        for(int i = 0;i<_guiTexts.Count;i++){
            _guiTexts[i].gameObject.active = val;
        }
    }
    /// <summary>
    /// Reads only the base element.
    /// </summary>
    public bool GetVisible(){
        return _guiText.gameObject.active;
    }

    public void SetPosition(float x, float y, float z){
        // Depth goes on the root object. The base element is then placed one unit higher in z than
        // the copies, which separates it in depth from them.
        Vector3 pos = _textGameObject.transform.localPosition;
        pos.z =z;
        _textGameObject.transform.localPosition = pos;
        // pos was read before this call, which changes only pixelOffset, so the loop below still
        // uses the root's local position.
        SetPosition(x,y);
        for(int i=0;i<_guiTexts.Count;i++){
            if(i==0){
                _guiTexts[i].gameObject.transform.localPosition = new Vector3(pos.x,pos.y,pos.z+1);

            }else{
                _guiTexts[i].gameObject.transform.localPosition = pos;
            }
        }
    }

    /// <summary>
    /// The base element goes at the scaled point. Copy i is shifted by _offset to the left when i
    /// is odd and downward when i is below 3. With x 10, y 20, scale 1 and _offset 1, copy 1 lands
    /// at (9,19), copy 2 at (11,19) and copy 4 at (11,21).
    /// </summary>
    public void SetPosition(float x, float y){
        x*=ConsVariable._ScaleX;
        y*=ConsVariable._ScaleY;
        for(int i=0;i<_guiTexts.Count;i++){
            
            if(i == 0){
                _guiTexts[i].pixelOffset = new Vector2(x,y);
            }else{
                float xMul = 1;
                if(i%2==1){
                    xMul = -1;
                }
                float yMul = 1;
                if(i<3){
                    yMul = -1;
                }

                _guiTexts[i].pixelOffset = new Vector2(x+xMul*_offset,y+yMul*_offset);      

            }
        }
    }

    /// <summary>
    /// Undoes the scaling from SetPosition, so it returns the unscaled coordinates that were passed
    /// in. Returns (0,0) when no element exists.
    /// </summary>
    public Vector2 GetPosition(){

        if(_guiTexts.Count >0){
            Vector2 pos = _guiTexts[0].pixelOffset;
            pos.x/=ConsVariable._ScaleX;
            pos.y/=ConsVariable._ScaleY;

            return pos;
        }

        if(_guiText!= null){
            Vector2 pos = _guiText.pixelOffset;
            pos.x/=ConsVariable._ScaleX;
            pos.y/=ConsVariable._ScaleY;

            return pos;            
        }
        return new Vector2(0,0);
    }

    public void SetAlignment(TextAlignment alignment){
        for(int i = 0;i<_guiTexts.Count;i++){
            _guiTexts[i].alignment = alignment;
        }
    }

    public void SetAnchor(TextAnchor anchor){
        for(int i =0;i<_guiTexts.Count;i++){
            _guiTexts[i].anchor = anchor;
        }
    }

    public GUIText GetGuiText(){
        return _guiText;
    }
    public List<GUIText> GetAllGuiText(){
        return _guiTexts;
    }

    /// <summary>
    /// Shrinks _guiText by 2 points at a time until its screen rect fits width, stopping once the
    /// size is 10 or less. It then copies that size to every element so the copies match. Returns
    /// early when the text already fits.
    /// </summary>
    private void ResizeText(int width)
    {

        if (_guiText == null)
        {
            return;
        }

        Rect screenRect = _guiText.GetScreenRect();

        if (screenRect.width <= width)
        {
            return;
        }

        while (_guiText.GetScreenRect().width > width)
        {
            if (_guiText.fontSize <=10 || (_guiText.fontSize - 10)<=0)
            {
                break;
            }            
            _guiText.fontSize -= 2;
        }

        if (_guiTexts == null)
            return;
        foreach(GUIText obj in _guiTexts){
            obj.fontSize = _guiText.fontSize;
        }
    }


    /// <summary>
    /// Greedy word wrap: each next word is appended to the current line on source and measured with
    /// GetScreenRect. If the line overflows, it is committed with a newline and the word starts the
    /// next line. This overwrites source.text, which the caller replaces afterwards. For "a b c",
    /// where "a b" fits but "a b c" does not, the result is "a b\nc". A single word is returned
    /// unwrapped.
    /// </summary>
    private string WrapText(string text, GUIText source, int width)
    {
        if (text == null)
        {
            return string.Empty;
        }
    
        //split by word
        string[] arrayText = text.Split(' ');
    
        string result = "";
        string processed = "";
        
        if(arrayText.Length == 1)
        {
            return text;
        }
        
        source.text = "";
        
        processed = arrayText[0];
        
        for (int i = 1; i < arrayText.Length; i++)
        {
            string s = arrayText[i].Trim();
            
            source.text = processed + " " + s;
            
            if(source.GetScreenRect().width > width)
            {
                result = result + processed + "\n";
                
                // The last word is flushed here, because the loop ends without another pass.
                if(i + 1 != arrayText.Length)
                {
                    processed = s;
                }
                else
                {
                    result += s;
                }
            }
            else if(i + 1 == arrayText.Length)
            {
                result = result + processed + " " + s;
            }
            else
            {
                processed = processed + " " + s;
            }
        }
    
        return result;
    }

}
