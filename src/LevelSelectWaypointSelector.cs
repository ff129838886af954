/*
 * A level-select path editor that shows one of two map sprites and moves a dot sprite along
 * waypoint paths. At Awake, paths are read from an XML resource into a dictionary keyed by town
 * id. Recorded mouse clicks build a new path, which number keys copy into that dictionary, keypad
 * keys play back, and S writes back to the XML asset. While a path plays, Update only advances the
 * movement; key input and dragging resume after the movement's end callback clears the playing
 * flag.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Text;

public class LevelSelectWaypointSelector : MonoBehaviour{

    private const string map1_location = "Images/LevelSelect/Level_Transition_paths_left";
    private const string map2_location = "Images/LevelSelect/Level_Transition_paths_Right";
    private const string dot_location = "Images/LevelSelect/dot";
    /// <summary>
    /// Keyed by the town_id attribute. LoadFromXML fills it, SaveToTemp adds or replaces entries,
    /// and SaveToXML writes every entry back out.
    /// </summary>
    private Dictionary<int, List<QMPath>> pathsLibrary;
    private Sprite map1;
    private Sprite map2;
    private Sprite dot;
    private QueuedMovement movement;

    /// <summary>
    /// Set true whenever playback starts and cleared only by OnMovementEnd; while true, Update
    /// ignores all input.
    /// </summary>
    private bool playing = false;
    private bool dragging = false;
    private bool recording = false;

    /// <summary>
    /// Waypoints clicked while recording, in click order, each with the value 1f that recorded
    /// points carry.
    /// </summary>
    private List<QMPath> storedPaths = new List<QMPath>();

    private void Awake(){
        Initialize();
    }

    private void Initialize(){
        // Runs first so pathsLibrary exists before any keypad key can index it.
        LoadFromXML();
        map1 = new Sprite();
        map1.InitSprite( "Map_1" ,map1_location, null);
        map1.SetZPosition( 0 );
        map1.SetParentTransform( gameObject );
        map1.SetPosition( 0 , 0 , false , true );

        map2 = new Sprite();
        map2.InitSprite( "Map_2" ,map2_location, null);
        map2.SetZPosition( 0 );
        map2.SetParentTransform( gameObject );
        map2.SetPosition( 0 , 0 , false , true );
        map2.SetVisible( false );

        dot = new Sprite();
        dot.InitSprite( "loca_carriage" ,dot_location, null);
        // The dot sits at z 1 and the maps at z 0.
        dot.Set3DWorldPosition( 0 , 0 , 1 );
        dot.SetParentTransform( gameObject );


        // This hardcoded seven-point path only constructs the movement; each playback here calls
        // ChangePath first.
        List<QMPath> pList = new List<QMPath>();
        pList.Add( new QMPath( new Vector2( 250f , 145f) , 1f) );
        pList.Add( new QMPath( new Vector2( 228f , 137f) , 1f) );
        pList.Add( new QMPath( new Vector2( 215f , 156f) , 1f) );
        pList.Add( new QMPath( new Vector2( 169f , 202f) , 1f) );
        pList.Add( new QMPath( new Vector2( 155f , 215f) , 1f) );
        pList.Add( new QMPath( new Vector2( 154f , 228f) , 1f) );
        pList.Add( new QMPath( new Vector2( 171f , 244f) , 1f) );

        movement = new QueuedMovement(dot, pList);
        // The callback is registered by method name on this component, so renaming OnMovementEnd
        // needs this string changed too.
        movement.SetCallBack( "OnMovementEnd" , this , null);
    }

    /// <summary>
    /// Clearing playing hands control back to CheckKeyInput and DoActions in Update.
    /// </summary>
    public void OnMovementEnd(){
        playing = false;
    }

    private void Update(){
        if(playing){
            movement.Update(Time.deltaTime );
        }else{
            CheckKeyInput();
            DoActions();
        }
    }

    /// <summary>
    /// The else-if chain handles at most one action per frame, and earlier branches win. If
    /// LeftArrow and S are released in the same frame, only the map switch happens.
    /// </summary>
    private void CheckKeyInput(){
        if(Input.GetKeyUp( KeyCode.LeftArrow )){
            map1.SetVisible( true );
            map2.SetVisible( false );
        }else if(Input.GetKeyUp( KeyCode.RightArrow )){
            map1.SetVisible( false );
            map2.SetVisible( true );
        }else if(Input.GetKeyUp( KeyCode.E )){
            dragging = !dragging;
            Debug.Log( "Dragging " + (dragging? "ON" : "OFF") );
        }else if(Input.GetButtonUp( "Fire1" )){
            if(recording){
                // Input.mousePosition counts y up from the bottom, so subtracting it from
                // SCREEN_HEIGHT gives a top-down y. If SCREEN_HEIGHT were 768, a click at y 100
                // would be stored as 668.
                storedPaths.Add( new QMPath( new Vector2( Input.mousePosition.x , ConsVariable.SCREEN_HEIGHT - Input.mousePosition.y) , 1f) );
                Debug.Log( "Path stored : " + Input.mousePosition.x + ", " + (ConsVariable.SCREEN_HEIGHT - Input.mousePosition.y) );
            }
        }else if(Input.GetKeyUp( KeyCode.R )){
            recording = !recording;
            Debug.Log( "Recording " + (recording? "ON" : "OFF") );
        }else if(Input.GetKeyUp( KeyCode.S )){
            SaveToXML();
        }else if(Input.GetKeyUp( KeyCode.Alpha2 )){
            SaveToTemp( 2 );
        }else if(Input.GetKeyUp( KeyCode.Alpha3 )){
            SaveToTemp( 3 );
        }else if(Input.GetKeyUp( KeyCode.Alpha4 )){
            SaveToTemp( 4 );
        }else if(Input.GetKeyUp( KeyCode.Alpha5 )){
            SaveToTemp( 5 );
        }else if(Input.GetKeyUp( KeyCode.Alpha6 )){
            SaveToTemp( 6 );
        }else if(Input.GetKeyUp( KeyCode.Alpha7 )){
            SaveToTemp( 7 );
        }else if(Input.GetKeyUp( KeyCode.Alpha8 )){
            SaveToTemp( 8 );
        }else if(Input.GetKeyUp( KeyCode.C )){
            // Clearing is refused while recording is on, so recording must be toggled off first.
            if(recording == false){
                storedPaths.Clear();
                Debug.Log( "Stored paths cleared" );
            }
        }else if(Input.GetKeyUp( KeyCode.P )){
            movement.ChangePath( storedPaths );
            movement.Play();
            playing = true;
            Debug.Log( "Playing " + (playing? "ON" : "OFF") );
        }else if(Input.GetKeyUp( KeyCode.Keypad2 )){
            // Indexing throws KeyNotFoundException when id 2 was neither loaded from XML nor saved
            // with the Alpha2 key. The same holds for keypad keys 3 to 8.
            movement.ChangePath( pathsLibrary[2] );
            movement.Play();
            playing = true;
            Debug.Log( "Playing " + (playing? "ON" : "OFF") );
        }else if(Input.GetKeyUp( KeyCode.Keypad3 )){
            movement.ChangePath( pathsLibrary[3] );
            movement.Play();
            playing = true;
            Debug.Log( "Playing " + (playing? "ON" : "OFF") );
        }else if(Input.GetKeyUp( KeyCode.Keypad4 )){
            movement.ChangePath( pathsLibrary[4] );
            movement.Play();
            playing = true;
            Debug.Log( "Playing " + (playing? "ON" : "OFF") );
        }else if(Input.GetKeyUp( KeyCode.Keypad5 )){
            movement.ChangePath( pathsLibrary[5] );
            movement.Play();
            playing = true;
            Debug.Log( "Playing " + (playing? "ON" : "OFF") );
        }else if(Input.GetKeyUp( KeyCode.Keypad6 )){
            movement.ChangePath( pathsLibrary[6] );
            movement.Play();
            playing = true;
            Debug.Log( "Playing " + (playing? "ON" : "OFF") );
        }else if(Input.GetKeyUp( KeyCode.Keypad7 )){
            movement.ChangePath( pathsLibrary[7] );
            movement.Play();
            playing = true;
            Debug.Log( "Playing " + (playing? "ON" : "OFF") );
        }else if(Input.GetKeyUp( KeyCode.Keypad8 )){
            movement.ChangePath( pathsLibrary[8] );
            movement.Play();
            playing = true;
            Debug.Log( "Playing " + (playing? "ON" : "OFF") );
        }
    }

    private void DoActions(){
        if(dragging){
            // Uses the same y flip as recording, so the dot follows the cursor in top-down
            // coordinates.
            dot.SetPosition( Input.mousePosition.x , ConsVariable.SCREEN_HEIGHT - Input.mousePosition.y , false , true);
        }
    }

    private void LoadFromXML(){
        // Expects a Paths root with Path elements, each carrying town_id and child elements with x
        // and y attributes.
        List<XmlNode> pathList = XMLParser.ParseXMLByElementName(  "Images/LevelSelect/newtown_travelpath" , "Paths" , "Path" );
        pathsLibrary = new Dictionary<int , List<QMPath>>();

        foreach(XmlNode pathNode in pathList){
            // int.Parse throws on a non-numeric id, and a repeated town_id makes the Add below
            // throw ArgumentException.
            int pathId = int.Parse( pathNode.Attributes.GetNamedItem( "town_id" ).Value );
            List<QMPath> path = new List<QMPath>();
            foreach(XmlNode wayPoint in pathNode.ChildNodes){
                float x = float.Parse( wayPoint.Attributes.GetNamedItem( "x" ).Value );
                float y = float.Parse( wayPoint.Attributes.GetNamedItem( "y" ).Value );
                // Loaded waypoints get 0.3f, while recorded ones get 1f.
                path.Add( new QMPath( new Vector2( x, y) , 0.3f) );
            }
            pathsLibrary.Add( pathId , path );
        }
    }
    private void SaveToTemp( int atIndex ){
        // Copies the list so that a later Clear of storedPaths leaves the saved entry intact. This
        // replaces any existing entry with that id.
        pathsLibrary[atIndex] = new List<QMPath>( storedPaths );
    }
    private void SaveToXML( ){
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        settings.Encoding = Encoding.UTF8;

        // Relative to the process's working directory. It names the same asset that LoadFromXML
        // reads through its extension-less resource path.
        string filename = "Assets/Resources/Images/LevelSelect/newtown_travelpath.xml";
        using(XmlWriter writer = XmlWriter.Create( filename , settings )){
            writer.WriteStartDocument();
            writer.WriteStartElement( "Paths" );

            // Paths are written in the dictionary's enumeration order, which is not sorted by id.
            foreach(int key in pathsLibrary.Keys){
                writer.WriteStartElement( "Path" );
                WriterUtils.WriteAttribute( writer, "town_id" , key.ToString() );

                foreach(QMPath node in pathsLibrary[key]){
                    writer.WriteStartElement( "position" );
                    // ToString and the float.Parse in LoadFromXML both use the current culture, so
                    // a saved file reads back correctly under the same culture settings.
                    WriterUtils.WriteAttribute( writer, "x" , node._location.x.ToString() );
                    WriterUtils.WriteAttribute( writer, "y" , node._location.y.ToString() );
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
    }
}
