/*
 * Holds every customer (called zombie throughout) of one level, from loading to end-of-level
 * scoring. The main constructor reads the level's customer entries, and the LoadPart overloads
 * turn them into Customer objects in order. Outside digging scenes each loaded customer gets a
 * countdown timer whose callback, ActiveThisCustomer, seats it at once if a seat is free or else
 * queues it in _customerWaiting. Update then releases one queued customer per frame, ticks every
 * customer and its patience, recomputes the door flags and counts down the seat delay that
 * IsSeatAvaialble checks. The remaining methods count customers by state for result screens,
 * hit-test clicks, and drive the stone-defence, arrangement and whack scenes.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

class LevelCustomerManager
{
    /// <summary>
    /// In interior scenes, Update calls UpdatePatience only once patiencePoll has reached this
    /// value.
    /// </summary>
    const float patienceUpdateTime /* 1 second for patience attribute update */ = 1;
    /// <summary>
    /// Frame time summed by Update since the last interior patience tick, then reset to zero after
    /// that tick.
    /// </summary>
    private float patiencePoll;

    /// <summary>
    /// Seats scanned by IsSeatAvaialble. The constructor stores the same list object here and in
    /// _pSeats, and each customer gets it as _seatStation, so clearing it in DestroyCustomerManager
    /// empties all of them and the caller's list.
    /// </summary>
    private List<Station> _stationSeats;
    /// <summary>
    /// One timer object per loaded customer, added in LoadCustomer. ActiveThisCustomer removes each
    /// one when it fires, so the list holds only timers that have not fired yet.
    /// </summary>
    public List<GameObject> _entryZombiesTimer = new List<GameObject>();
    /// <summary>
    /// Starts at the constructor's layer argument and is raised by one for each loaded customer.
    /// </summary>
    public int _layerNumber;
    /// <summary>
    /// Cleared by Update as soon as any customer is IDLE. No code here sets it back to true.
    /// </summary>
    public bool _preZombieTime = true;
    /// <summary>
    /// -1 means no unplayed customer type has been found. Otherwise it holds the first id recorded
    /// by CheckNewZombie.
    /// </summary>
    public int _newZombie = -1;
    /// <summary>
    /// Set by FinishAllZombies. While true, fired timers activate nobody and Update releases nobody
    /// from the waiting queue.
    /// </summary>
    public bool _timesUp = false;
    
    /// <summary>
    /// LoadCustomer sets each customer's _zombieId to its index in this list, which is what
    /// GetCustomerbyId relies on.
    /// </summary>
    private List<Customer> customerList = new List<Customer>();
    /// <summary>
    /// First-in, first-out queue of customers whose timer fired with no seat free, or any customer
    /// but the first in a tutorial level.
    /// </summary>
    List<Customer> _customerWaiting = new List<Customer>();

    /// <summary>
    /// Parent object named "zombies" under which every loaded customer's animation transform is
    /// placed.
    /// </summary>
    private GameObject _groupManager;
    /// <summary>
    /// Seconds left before another customer may be seated. IsSeatAvaialble treats any value other
    /// than exactly 0 as no free seat.
    /// </summary>
    private float _seatDelayTimer;
    /// <summary>
    /// Rebuilt by every Update: true only when some LEAVING customer has its door open; _entryDoor
    /// is then false.
    /// </summary>
    public bool _updateDoor = false;
    public bool _entryDoor = true;
    
    //loading by level by number
    private List<LevelCustomerDetails> custDetailsList;
    private List<Station> _pSeats;
    /// <summary>
    /// Index of the next entry in custDetailsList to load. Both LoadPart overloads move it forward,
    /// so no entry is loaded twice.
    /// </summary>
    private int currentCustomerLoaded;

    // more loading stuff
    private int maxLoadCount = 1;
    /// <summary>
    /// Number of LoadPart() calls that got past the guard. Once it reaches maxLoadCount, that call
    /// loads all remaining entries.
    /// </summary>
    private int currentLoadCount;
    /// <summary>
    /// Distinct customer ids already loaded. LoadPart() stops a batch at the first entry whose id
    /// is not in here yet.
    /// </summary>
    private List<int> customerIDLoaded = new List<int>();
    
    /// <summary>
    /// False in both digging scenes. There LoadCustomer creates no entry timer, so customers are
    /// not activated through the timer path.
    /// </summary>
    private bool notDiggingMinigame;
    
    /// <summary>
    /// Starts as the _Interior flag and is set true by FinishAllZombies.
    /// </summary>
    public bool _allPerfect = false;

    /******************************************************************************
    Name: LevelCustomerManager
    Purpose: initialize
    Precondition: none
    Postconditions: data initialized. 
    ******************************************************************************/    
    public LevelCustomerManager(int layer, List<Station> pSeats, string loadLevel = "")
    {
        // Both seat fields receive the same list object.
        _layerNumber        = layer;
        _stationSeats       = pSeats;
        
        _groupManager =  new GameObject();
        _groupManager.name = "zombies";
        _seatDelayTimer = 0;
        _allPerfect = Singleton.GetInstance()._Interior;

        string activeLevel = Singleton.GetInstance()._activeLevel;

        // A non-empty loadLevel replaces the active level name. The ARRANGE_A branch below ignores
        // both and looks up the current town's level file instead.
        if(loadLevel != string.Empty)
        {
            activeLevel = loadLevel;
        }
        LevelDetails levelDetails = null;
        
        if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A)
        {
            var filename = Singleton.GetInstance()._qlsManager._levels[Singleton.GetInstance()._currentTown];
            levelDetails = Singleton.GetInstance()._qlsManager.GetArrangeLevelDetails( filename );
        } 
        else
        {
            levelDetails = Singleton.GetInstance()._qlsManager.GetLevelDetails( activeLevel ); 
        }

        // From here on the entry list is fixed. Its order is the order in which customers are
        // loaded and given ids.
        custDetailsList = levelDetails.GetLevelCustomerDetails();

        // True in every scene except DIGGING_A and DIGGING_B.
        notDiggingMinigame = (Singleton.GetInstance()._sceneType != sceneType.DIGGING_A) &&
                              Singleton.GetInstance()._sceneType != sceneType.DIGGING_B;
        _pSeats = pSeats;
     
        currentCustomerLoaded = 0;
    }

    /// <summary>
    /// Only the group object is made here. The level entries and seat lists stay null, so loading
    /// and seat checks need the other constructor.
    /// </summary>
    public LevelCustomerManager()
    {
        _groupManager =  new GameObject();
        _groupManager.name = "zombies";
    }
    
    /// <summary>
    /// Caps how many LoadPart() calls each stop at a new customer id. The default of 1 makes the
    /// first call load every entry.
    /// </summary>
    public void SetMaxLoads(int max) 
    {
        maxLoadCount = max;
    }
    
    /******************************************************************************
    Name: LoadPart
    Purpose: loads a customer into the LevelCustomerManager
    Precondition: - none
    Postconditions: - loads customers
    ******************************************************************************/
    public void LoadPart()
    {
       
        //Safeguard for loading extra zombies
        if (currentCustomerLoaded >= custDetailsList.Count)
        {
            // Every entry is already loaded, so calling again is harmless and only logs.
            Debug.Log("Skipping load part");
            return;
        }

        // The loop below compares this count with maxLoadCount, so it has to rise before the loop
        // runs.
        currentLoadCount++;
        if (!customerIDLoaded.Contains(custDetailsList[currentCustomerLoaded]._id)) {
            customerIDLoaded.Add(custDetailsList[currentCustomerLoaded]._id);
        }
        // The entry at the current index is always loaded, even when its id is new.
        LoadCustomer(currentCustomerLoaded);
        currentCustomerLoaded++;

        // throw the rest of zombies into the wave
        for (int i = currentCustomerLoaded; i < custDetailsList.Count; i++) {
            if (!customerIDLoaded.Contains(custDetailsList[i]._id) && currentLoadCount < maxLoadCount) {
                break;
            }
            if (!customerIDLoaded.Contains(custDetailsList[i]._id)) {
                customerIDLoaded.Add(custDetailsList[i]._id);
            }
            LoadCustomer(i);
            currentCustomerLoaded++;
        }

    }

    /// <summary>
    /// Loads entries in proportion to progress current/max, counted from the first entry not yet
    /// loaded.
    /// </summary>
    public void LoadPart(float current, float max)
    {
        //Safeguard for loading extra zombies
        if (currentCustomerLoaded >= custDetailsList.Count)
        {
            Debug.Log("Skipping load part");
            return;
        }

        // Ceiling of the entry count times the progress fraction. Example: 10 entries at 3 of 4
        // gives ceil(7.5) = 8, so indexes up to 7 are loaded.
        int loadUpto = (int)Mathf.Ceil(custDetailsList.Count * (current/max)); 
        if (loadUpto > custDetailsList.Count)
        {
            loadUpto = custDetailsList.Count;
        }


        for(int j = currentCustomerLoaded; j < loadUpto; j++)
        {
            
            // In ARRANGE_A, loading stops once there are as many customers as visible stations.
            // The rest stay pending for a later call.
            if ( Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A && 
                 customerList.Count >= Singleton.GetInstance()._stationManager._stationsVisible )
            {
                break;
            }
            
            LoadCustomer(j);
            currentCustomerLoaded ++;
        }
    }

    /// <summary>
    /// Builds the customer for entry x, and its entry timer outside digging scenes.
    /// </summary>
    private void LoadCustomer(int x)
    {
            LevelCustomerDetails temp = custDetailsList[x];
            // temp._id picks the customer type's data, which supplies the animation file path and
            // its index.
            CustomerDetails dat = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(temp._id);
            
                Customer customer = new Customer("customer" + x, dat._filepath, temp.GetQueues(), temp._id);
           
                customer._seatStation = _pSeats;
                // The list count before the add equals the new customer's index.
                customer._zombieId = customerList.Count;

                customerList.Add(customer);

                // Passes the type index plus one, which CheckNewZombie turns into its "zombie"+id
                // key.
                CheckNewZombie( dat._index + 1 );
                
            if(notDiggingMinigame)
            {
                GameObject timeObj = new GameObject();
                timeObj.name = "timer " + dat._filepath + " " +  x;
                Countdowntimer countDown = timeObj.AddComponent<Countdowntimer>();
                // The timer gets the method name "ActiveThisCustomer" and the pair (timer object,
                // customer), which match that method's two parameters.
                countDown.Initialize(temp._timeIn, "ActiveThisCustomer", timeObj,  this, new object[] { timeObj, customer });                    
                
                _entryZombiesTimer.Add(timeObj);
                // Parenting the timer under the customer's animation object puts it in the same
                // "zombies" hierarchy.
                timeObj.transform.parent =  customer._customerAnimations.transform;
            }

                customer._customerAnimations.transform.parent =  _groupManager.transform;

          _layerNumber ++;
    }

    //Quick test function to add one customer to a random position
    public void AddTestCustomer()
    {
        // The integer form of Random.Range excludes the upper bound, so the index is 0 to 8.
        int i = UnityEngine.Random.Range(0,9);
        var dat = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(i);

        if(dat == null)
        {
            Debug.Log("NULL cd: " + i + " id");
            return;
        }
      
        // Unlike LoadCustomer, this passes no queues, sets neither seats nor _zombieId, and
        // creates no entry timer. The customer starts IDLE at a random screen position.
        Customer customer = new Customer("customer-test " + customerList.Count, dat._filepath, null, dat._index);
        customer.SetState(CustomerState.IDLE);
        customer._entity.SetPositionPixelInset( UnityEngine.Random.Range(100,900), UnityEngine.Random.Range(100,600), false );

        customerList.Add(customer);
    }
    
    /******************************************************************************
    Name: GetAllCustomers
    Purpose: returns all the customers
    Precondition: customerList
    Postconditions: none
    ******************************************************************************/
    public List<Customer> GetAllCustomers()
    {
        return customerList;
    }
        
    /******************************************************************************
    Name: StopGoAllTimerIncomingZombie
    Purpose: Stop or good all the time zombie. Don't spawn zombies when the level is paused.
    Precondition: _entryZombieTimer and Stop
    Postconditions: all entry timers paused or resumed
    ******************************************************************************/    
    public void StopGoAllTimerIncomingZombie(bool value)
    {
        // Applies the same flag to every timer that has not fired yet. Fired timers are no longer
        // in the list and are left alone.
        foreach (GameObject timer in _entryZombiesTimer)
        {   
            timer.GetComponent<Countdowntimer>()
                .Pause(value);
        }
    }

    /// Resumes the in timer after a game is not a minigame
    public void ResumeTimerEntry()
    {
        // Nothing changes in a minigame or while the in-game tutorial input layer is present.
        if (!Singleton.GetInstance()._isMinigame && !Singleton.GetInstance()._inputManager.LayerExist( eInputLayers.TUTORIAL_INGAME ))
        {
            // Timers run while a seat is free and stop while none is, as IsSeatAvaialble() is passed
            // as Pause's play flag.
            StopGoAllTimerIncomingZombie( IsSeatAvaialble() );
        }
    }

    /// <summary>
    /// True only if some seat is unoccupied and reports IsSeatAvailable while the seat delay is
    /// exactly zero. In interior scenes a free stretcher point (not -1) is also required.
    /// </summary>
    bool IsSeatAvaialble()
    {
        bool check = false;
        for(int i = 0; i < _stationSeats.Count; i++)
        {
            if(_stationSeats[i]._isOccupied == false &&  _stationSeats[i].IsSeatAvailable() == true)
            {
                // While the delay is non-zero, check stays false for every seat, so the method
                // returns false.
                check = (_seatDelayTimer == 0);
                
                if(check) break;
            }
        }

        if(check && Singleton.GetInstance()._Interior)
        {
            // The stretcher test runs only when a seat passed, and can still turn the answer to
            // false.
            check = (Singleton.GetInstance()._map.GetAvailableStretcherPoint() !=  -1);
        }

        return check;
    }

    /******************************************************************************
    Name: ActiveThisCustomer
    Purpose: removes the entry timer and activates the customer or lets it wait
    Precondition: _entryZombieTimer
    Postconditions: timer param removed from _entryZombiesTimer
    ******************************************************************************/  
    public void ActiveThisCustomer(object param, object param2)
    {
        // param is null when Update or a tutorial release hands in a customer from the queue, and
        // then there is no timer to remove.
        GameObject obj  = (GameObject)param;
        Customer customer = (Customer)param2;
        if(obj != null)
        {
            // The timer is removed before the times-up check, so timers that fire after the end
            // still leave the pending list.
            _entryZombiesTimer.Remove(obj);
        }

        if(_timesUp)
        {
            return;
        }
        
        // In tutorial levels only the customer with _zombieId 0 enters directly. The others wait
        // for ActivateNextTutorialZombie.
        if( Singleton.GetInstance()._tutorialLevel && customer._zombieId > 0)
        {
            _customerWaiting.Add(customer);
            return;
        }    

        if(IsSeatAvaialble())
        { 
            customer.ActiveThisCustomer();           
           
            // Outside interior scenes the delay stays 0, so the next customer can be seated on the
            // next check.
            _seatDelayTimer = !Singleton.GetInstance()._Interior ?  0 : ConsVariable.SeatDelay;
        }
        else
        {
            _customerWaiting.Add(customer);
        }
       
    }

    // function to activate all waiting customers. Used to bypass certain methods
    public void ActivateAllCustomers()
    {
        // The timer at index 0 is fired each time because its callback removes it from the list.
        // The counter allows at most Count+1 calls, so the loop ends even if a callback does not
        // remove its timer.
        for (int i = _entryZombiesTimer.Count; _entryZombiesTimer.Count > 0 && i >=0 ; i--)
        {
            _entryZombiesTimer[0].GetComponent<Countdowntimer>().InvokeCallBack();
        }
    }

    /******************************************************************************
    Name: CustomerHoverTest
    Purpose: hover hit test - using this for zombies that are busy
    Precondition: 
    Postconditions: 
    ******************************************************************************/ 
     public Customer CustomerHoverTest(float x, float y)
    {
        // Returns the first customer in list order whose HitTest passes, or null.
        foreach (Customer c in customerList)
        {
            if (c.HitTest (x, y))
            {
                return c;
            }
        }
            
        return null;
    }   

    public Customer CustomerClickTest(float x, float y)
    {
        Customer zombie = null;
        foreach (Customer c in customerList)
        {
            // The returned customer comes from HitTestZombie and is not necessarily c itself. The
            // first non-null result wins.
            zombie = c.HitTestZombie(x, y);
            
            if (zombie != null)
            {
                return zombie;
            }
        }
        
        return zombie;
    }  
    
    public Customer GetCustomerbyId(int id)
    {
        // Ids are indexes into customerList, so anything outside 0..Count-1 gives null.
        if(id<0 || id >= customerList.Count) 
        {
            return null;
        }
        
        return customerList[id];
    }

    /******************************************************************************
    Name: Update
    Purpose: calls update on all managed customers
    Precondition: none
    Postconditions: none
    ******************************************************************************/    
    public void Update ()
    {
        // At most one queued customer is released per frame, oldest first, and none in tutorial
        // levels or after times up.
        if(_customerWaiting.Count > 0 && 
            !_timesUp &&
            !Singleton.GetInstance()._tutorialLevel &&
            IsSeatAvaialble()
        )
        {
            ActiveThisCustomer(null, _customerWaiting[0]);
            // The head is removed only after ActiveThisCustomer has run for it.
            _customerWaiting.RemoveAt( 0 );
        }


	    var delta       = Time.deltaTime; 

        patiencePoll += delta;
        // Example in an interior scene with 0.4 s frames: the poll reads 0.4, 0.8, then 1.2, so
        // one UpdatePatience(1.2) call runs and the poll resets. The extra 0.2 s is dropped.
        bool updatePatience = patiencePoll >= patienceUpdateTime;    // for patience update

        // Defaults for this frame. The loop below flips them for the first leaving customer it
        // finds with its door open.
        _updateDoor = false;
        _entryDoor = true;

        foreach (Customer customer in customerList)
        {      
		    customer.Update (delta);
            
            if(Singleton.GetInstance()._Interior)
            {
                if(updatePatience)
                {
                    customer.UpdatePatience(patiencePoll); 
                }
            }
            else
            {
                // Outside interior scenes, patience is advanced by every frame's delta instead.
                customer.UpdatePatience(delta);
            }

            if(_preZombieTime && customer._state == CustomerState.IDLE)
            {
                _preZombieTime = false;
            }

            if(_updateDoor == false && customer._entity._doorOpen== true && customer._state == CustomerState.LEAVING)
            {
                _updateDoor = true;
                _entryDoor = false;
            }
        }

        // Runs after the loop, so a delay set during this frame's release is not reduced until the
        // next frame.
        UpdateSeatDelay(delta);
        if(updatePatience)
        {
            patiencePoll = 0;
        }
    }

    public void UpdateSeatDelay(float delta)
    {
        // Clamped at zero so that the exact equality test in IsSeatAvaialble can succeed.
        _seatDelayTimer -= delta;
        if(_seatDelayTimer < 0)
        {
            _seatDelayTimer = 0;
        }
    }


        /******************************************************************************
    Name: CountProcessedZombies
    Purpose: for leveleComplete screen
    Precondition: none
    Postconditions:  [0] = allClear, 
                     [1] = finishedZombies,
                     [2] = result (1 = clear, 0 = lost)
                     [3] = runaway zombie count
    ******************************************************************************/   
    public List<int> CountProcessedZombies(bool timeOver)
    {
        // Returns [allClear, FINISHED count, GetLevelResult of that count, count in INACTIVE
        // state]. The last value is what the header calls the runaway count.
        int finishedZombies = 0;

        int killZombieCount = 0;
        
        int runawayZombies = 0;

        foreach (Customer customer in customerList)
        {      
            if(customer._state == CustomerState.FINISHED)
            {
                finishedZombies++;
            }
            
            // Every customer that is neither FINISHED nor RUNAWAY counts here, INACTIVE ones
            // included.
            if(customer._state != CustomerState.FINISHED && customer._state != CustomerState.RUNAWAY)
            {
                killZombieCount++;
            }

            if(customer._state == CustomerState.INACTIVE)
            {
                runawayZombies++;
            }
        }

        int allClear = 0;
        
        // Example: 3 FINISHED and 2 INACTIVE give 2 and 2 for the two counts, so allClear is 1
        // only when timeOver is true. A single WALKING customer would make it 0.
        if(killZombieCount == 0)
        {
            allClear = 1;
        }
        else if(killZombieCount == runawayZombies)
        {
            // when we got time over, level should be clear too because it will fail by default
            if(timeOver)
                allClear = 1;
        }
        
        List<int> rtr = new List<int>();
       
        rtr.Add(allClear);
        rtr.Add(finishedZombies);
        rtr.Add(GetLevelResult(finishedZombies));
        rtr.Add(runawayZombies);
             
        return rtr;
    }
    
    //this is for car buildings
    public int CountEnteredZombies()
    {
        // Counts every customer not in INACTIVE state.
        int entered = 0;
        
        foreach (Customer customer in customerList)
        {      
            if(customer._state != CustomerState.INACTIVE)
            {
                entered++;
            }
        }
        
        return entered;
    }
    
    //should buildings be cleared? (all zombies must be FINISHED)
    public int CountFinishedZombies()
    {
        int finishedZombies = 0;

        bool checkState = true;

        // In both stone-defence scenes the result is the sum of each customer's _timesRunaway
        // instead of a state count.
        if(Singleton.GetInstance()._sceneType == sceneType.STONEDEF_A || Singleton.GetInstance()._sceneType == sceneType.STONEDEF_B)
        {
            checkState = false;
        }
        
        float limit_y = Singleton.GetInstance()._map.GetEntrancePosition().y;
        
        foreach (Customer customer in customerList)
        {      
            if(checkState)
            {
                // Elsewhere, FINISHED and RUNAWAY customers each count once.
                if(customer._state == CustomerState.FINISHED || customer._state == CustomerState.RUNAWAY)
                {
                    finishedZombies++;
                    continue;
                }
            }
            
            else if(checkState == false)
            {
                finishedZombies += customer._timesRunaway;
            }
        }
        
        return finishedZombies;
    }    
    
    //should buildings be cleared? runaways are FINISHED, but leaving will clear favelas too
    public int CountRunawayZombiesExterior()
    {
        // Counts FINISHED and RUNAWAY customers, plus LEAVING ones whose y is below the map
        // entrance's y.
        int count = 0;
        foreach (Customer customer in customerList)
        {   
            var cs = customer._state;
            if(cs == CustomerState.FINISHED || cs == CustomerState.RUNAWAY )
            {
                count ++;
            }
            else if(customer._state == CustomerState.LEAVING)
            {
                float z;
                Vector2 pos = customer._entity.GetPosition();
                z = pos.y;
                if(z < Singleton.GetInstance()._map.GetEntrancePosition().y) 
                {
                    count++;
                    // In WHACK scenes this count also sets _timesRunaway to 1, which
                    // CountRunawayZombies then sees.
                    if(Singleton.GetInstance()._sceneType == sceneType.WHACK)
                    {
                        customer._timesRunaway = 1;
                    }
                }
            }
        }

        return count;
    }

    //alternative for stonedef
    public int CountRunawayZombies()
    {
        // Counts customers rather than run-aways. A customer with _timesRunaway 2 adds 1 here but
        // 2 to CountFinishedZombies in stone-defence scenes.
        int count = 0;
        foreach (Customer customer in customerList)
        {   
            if(customer._timesRunaway > 0)
            {
                count ++;
            }
        }


        Debug.Log("CountRunawayZombies() = " + count);
        return count;
    }


    
    
    //return the number of zombies that have been finished
    public int CountProcessedZombies()
    {
        // Only FINISHED counts; RUNAWAY customers do not.
        int finishedZombies = 0;
        
        foreach (Customer customer in customerList)
        {      
            if(customer._state == CustomerState.FINISHED)
            {
                finishedZombies++;
            }
        }
        
        return finishedZombies;
    }
    
    //returns the result of level as an integer
    public int GetLevelResult(int finishedZombies)
    {
         // Returns 1 only when the finished count reaches the total. An empty customer list
         // therefore gives 1 for 0.
         if(finishedZombies >= customerList.Count)
         {
             return 1;
         }
        
        return 0;
    }

    public void Debug_InspectZombies()
    {
        // The same per-customer lines are logged and collected into the text passed to
        // SetDebugText.
        string contents = "Debug_InspectZombies():   \n";
        
        foreach (Customer customer in customerList)
        {      
            string info = "zombie" +customer._zombieId  + " state: " +  customer._state;
            if(customer._atStation != null)
            {
                info += "  - station: "  + customer._atStation.GetStationName() + " state: " + customer._atStation._state;
            }
            
            Debug.Log(info);
            contents = contents + info + "\n";
        }

        Singleton.GetInstance().SetDebugText(contents);

        Debug.Log("customerwaiting contents:");
        foreach (Customer customer in _customerWaiting)
        {      
            Debug.Log("zombie " + customer._zombieId);
        }
    }
    
    
    /******************************************************************************
    Name: ProcessLayerOrdering
    Purpose: updates the layer of the customers based on the location
    Precondition: Customer list in manager
    Postconditions: updated Z positons if walking
    ******************************************************************************/
    public void ProcessLayerOrdering(List<Station>stations)
    {
        // Only walking customers are re-layered. Each station whose sprite box overlaps the
        // customer sets its depth, so the last overlapping station in the list decides.
        foreach (Customer customer in customerList)
        {          
            if(!customer.IsWalking())
            {
                continue;
            }

            Vector2 customerPoint = customer._boundingBox.GetCenter();
            foreach (Station st in stations)
            {
                Aabb2 stationsBB = st.GetStationSprite().GetBoundingBox();
                if (stationsBB.IsOverlapping(customer._boundingBox))
                {
                 Vector2 stationsPoint =   stationsBB.GetCenter();
                    // A customer whose centre is above the station centre (greater y) takes
                    // _zStart; otherwise it takes _zEnd.
                    float z = (customerPoint.y > stationsPoint.y) ? st._zStart : st._zEnd;
                
                customer._entity._as.SetZPosition(z);
                }
            }
        }
    }   

    public void SetZombieTargets(MoveableEntity entity)
    {
        foreach (Customer customer in customerList)
        {  
            // Only customers of type AWAKE_ATTACK are given the entity as their target.
            if(customer._awakeType == ZombieAwakeType.AWAKE_ATTACK)
            {
                customer.SetAttackTarget(entity);
            }
        }
    }

    public void InactivateWaitingZombies()
    {
        // Waiting customers not yet at a station become INACTIVE. The queue is then emptied
        // regardless.
        foreach (Customer customer in _customerWaiting)
        {  
            if(customer._atStation == null)
            {
                customer.SetState(CustomerState.INACTIVE);
            }
        }

        _customerWaiting.Clear();
    }

    /// <summary>
    /// Returns [patience level above 1, level 1, level 0 and not RUNAWAY, level 0 and RUNAWAY],
    /// with counts under the variable names as they stand. Negative levels are counted nowhere.
    /// </summary>
    public List<int> CountLowPatienceZombies()
    {
        int lowPatienceZombies = 0;
        int mediumPatienceZombies = 0;
        int runawayZombies = 0;
        int killedZombies = 0;

        foreach (Customer customer in customerList)
        {
            int patienceLevel = customer.GetPatienceLevel();

            if (patienceLevel == 1)
            {
                mediumPatienceZombies++;
            }
            else if (patienceLevel > 1)
            {
                lowPatienceZombies++;
            }
            else if ( patienceLevel == 0 )
            {
                if ( customer._state == CustomerState.RUNAWAY )
                {
                    killedZombies++;
                }
                else
                {
                    runawayZombies++;
                }
            }
        }

        List<int> ret_list = new List<int>();
        
       
        ret_list.Add(lowPatienceZombies);
        ret_list.Add(mediumPatienceZombies);
        ret_list.Add(runawayZombies);
        ret_list.Add(killedZombies);
        
        return ret_list;
    }


    public void FinishAllZombies()
    {
        // Set first so that entry timers firing afterwards activate nobody.
        _timesUp = true;

        foreach (Customer customer in _customerWaiting)
        {
            customer.SetState(CustomerState.FINISHED);
        }
        _customerWaiting.Clear();
        
        foreach (Customer customer in customerList)
            {      
            // Every customer, seated or not, is set to FINISHED.
            customer.SetState(CustomerState.FINISHED);
            }

        LevelDetails levelDetails;
        levelDetails = Singleton.GetInstance()._qlsManager.GetLevelDetails( Singleton.GetInstance()._activeLevel ); 
        // The score is set from the details of _activeLevel, whatever level the constructor
        // loaded.
        Singleton.GetInstance()._currentLevel._score = levelDetails._perfectscore;
        
        _allPerfect = true;
    }
    
    /// <summary>
    /// Only active customers change. A negative amount calls DecrementPatienceLevel |amount| times;
    /// zero or a positive amount calls IncrementPatienceLevel once with it.
    /// </summary>
    public void AjustAllPatience(int amount)
    {
        foreach (Customer cust in customerList)
            {      
                if(cust.IsActive())
                {
                int amt = Mathf.Abs(amount);
                    if(amount < 0)
                    {
                    for (int i = 0; i < amt; i++)
                        {
                            cust.DecrementPatienceLevel(false); // do one step, for nap time, that will put us into red                     
                        }
                    }
                    else
                    {
                        cust.IncrementPatienceLevel(amount);
                    }
                }
            }
    }

    public void SetupForStoneDef()
    {
        foreach (Customer cust in customerList)
        {
            cust.ResetHitCount();
        }
    }

    public void StoneDef_Update()
    {
         float deltaTime = Time.deltaTime;
        foreach (Customer cust in customerList)
            {
            // Stone-defence scenes tick customers through Update_StoneDef in place of Update, and
            // this does no patience or door work.
            cust.Update_StoneDef (deltaTime);
                }
    }

    /// <summary>
    /// Wakes one random customer that is ATGRAVE or IDLE, and returns whether there was one.
    /// </summary>
    public bool StoneDef_WakeUpRandom()
    {
        List<Customer> idleList = new List<Customer>();
        foreach (Customer cust in customerList)
        {
            if(cust._state == CustomerState.ATGRAVE || cust._state == CustomerState.IDLE)
            {
            idleList.Add(cust);
            }
        }

        if(idleList.Count > 0)
        {
        int i = UnityEngine.Random.Range(0,100);

        // A roll from 0 to 99 reduced modulo the candidate count. Example: 3 candidates and a roll
        // of 57 pick index 0.
        i = i % idleList.Count;

        idleList[i].WakeStoneDef();
        return true;
        }
        
        return false;
    }
	
	public int CountAwakeZombies()
	{
		int count = 0;
		foreach (Customer cust in customerList)
		{
			// Only these three states count as awake.
			if (cust._state == CustomerState.WALKING ||
			    cust._state == CustomerState.WALKING_TO_TARGET ||
			    cust._state == CustomerState.WAKING_ZOMBIE)
			{
				count++;
			}
		}

		return count;
	}

    public List<string> GetZombieAnimList()
    {
        List<string>    zombieAnimList = new List<string>();

        foreach (Customer cust in customerList)
        {
            // FINISHED customers add their animation file path, RUNAWAY ones the same path with
            // "|runaway" appended, and all others are skipped.
            if ( cust._state == CustomerState.FINISHED )
            {
                zombieAnimList.Add( Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(cust.GetIdInQDS())._filepath );
            } 
            else if ( cust._state == CustomerState.RUNAWAY )
            {
                zombieAnimList.Add( Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(cust.GetIdInQDS())._filepath + "|runaway" );
            }
        }

        return zombieAnimList;
    }
    
    public void ActivateNextTutorialZombie()
    {
        Debug.Log("ActivateNextTutorialZombie " + _customerWaiting.Count);
        // Releases at most one queued customer, oldest first, and only when a seat is free. It
        // does not check _timesUp.
        if(_customerWaiting.Count > 0 && IsSeatAvaialble())
        { 
            _customerWaiting[0].ActiveThisCustomer();

              _seatDelayTimer = !Singleton.GetInstance()._Interior ?  0 : ConsVariable.SeatDelay;

            _customerWaiting.RemoveAt(0);
        }
    }

    //Checks whether a new zombie is on the list, but not in the scrap list (ie not played before). If so, raise flag
    public void CheckNewZombie(int id)
    {   
        // Only the first unplayed id found is recorded; later calls return early.
        if(_newZombie != -1) return; //new zombie has already been seen

        if(Singleton.GetInstance()._tutorialLevel) return;
        
        string idCheck = "zombie" + id;
        
        // The key "zombie"+id is looked up in the active profile's played list. A miss marks the
        // id as new.
        if(!ProfileManager.GetInstance().GetActiveProfile()._zombiesPlayed.Contains(idCheck))
        {
            _newZombie = id;
        }
    }
    
    //Call to get zombies to move onto stations (called Post load)
    public void WalkToStations()
    {
        // Visible stations are visited in the order from Utils.CreateRandomList, whose values
        // index the station list. Customers are assigned in list order, one per station, and
        // customers beyond the number of visible stations are not sent anywhere.
        List<Station> sl = Singleton.GetInstance()._stationManager.GetStationList();
        
        List<int> stationRandom = Utils.CreateRandomList(sl.Count);
        
        int customerCount = 0;
        for (int j = 0; j < stationRandom.Count; j++)
        {
            if(!sl[stationRandom[j]]._visible) continue; //No vendor, don't send anyone
            
            if(customerCount < customerList.Count)
            {
                customerList[customerCount].GoToStation(sl[stationRandom[j]]);   
                customerCount++;   
            }
        }
    }
    
    /// Arrange game: Update customers  
    public void UpdateArrangementGame()
    {
        var deltaTime = Time.deltaTime; 
        foreach(Customer cust in customerList)
        {
            cust.UpdateArrangementGame(deltaTime);
        }

    }
    
    public void StartArrangementGame()
    {
        for(int i = 0; i < customerList.Count; i++)
        {
            Customer cust = customerList[i];
            Vector2 p = Singleton.GetInstance()._map.GetEntrancePosition();
            // Customer i starts at the entrance x with y = -100 - 100*i (i=0 gives -100, i=2 gives
            // -300), then snaps to the nearest waypoint. Nearby starts can snap to the same
            // waypoint.
            p.y = -100 - 100*i;
            int id = Singleton.GetInstance()._map.NearestWayPoint(p,false);
            p = Singleton.GetInstance()._map.GetPositionFromID(id);
            cust._entity.SetPosition(p.x,p.y);

            if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A)
            {
                cust.SetRivalIcon();
            }
            
            cust.HideBubble();
            cust.SetupDustParticles();
            cust.SetupBurnAnimation();

        }
    }
    
    public void ShowBubbles()
    {
        for(int i = 0; i < customerList.Count; i++)
        {
            Customer cust = customerList[i];
            cust.ShowBubble();
        }
    }
    
    /// <summary>
    /// On mouse move this returns the first customer whose HitTest passes. On click it prefers a
    /// hit from a customer that is not ATGRAVE, and falls back to the first ATGRAVE hit.
    /// </summary>
    public Customer CustomerArrangeHitTest(float x, float y, bool mousemove = false)
    {
        Customer zombie = null;         
        Customer graveZombieBackup = null;         
        
        if(mousemove == true)
        {
            foreach (Customer c in customerList)
            {
                if (c.HitTest (x, y))
                {
                    zombie = c;
                    break;
                }
            }
        }
        else
        {
            foreach (Customer c in customerList)
            {
                if(zombie == null)
                {
                    zombie = c.HitTestZombie(x,y);
                }
                if(zombie != null)
                {
                    // The state checked is that of c, the customer in the loop, not that of the
                    // returned hit. Clearing zombie makes the search continue to later customers.
                    if(c._state == CustomerState.ATGRAVE && graveZombieBackup == null)
                    {
                        graveZombieBackup = c;  // in the event the mouse down hands on a dug up plate, allow the zombie that's laying on it to respond
                        zombie = null;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }



        if(zombie == null)
        {
            zombie  = graveZombieBackup;
        }
        return zombie;
    }
    
    //stonedef call - to open vault            
    public List<Customer> GetInactiveZombies()
    {
        List<Customer> ret = new List<Customer>();

        foreach (Customer c in customerList)
        {
            if (c._state == CustomerState.INACTIVE)
            {
                ret.Add(c);
            }
        }
        return ret;
    }   

    public void SetZombieRise(Station st)
    {
        if(st == null) return;
        
        List<Customer> list = GetInactiveZombies();

        // The integer form of Random.Range excludes the upper bound, so the pick is a valid index
        // whenever at least one INACTIVE customer exists.
        int rndNum = UnityEngine.Random.Range(0, list.Count);
        
        Customer zombie = list[rndNum];

        zombie.GraveDigActivate(st);
    }

    public void DestroyCustomerManager()
    {
        _customerWaiting.Clear();
        // This is the list passed to the constructor, so the caller's seat list is emptied too.
        _stationSeats.Clear();
        
        foreach (Customer c in customerList)
        {
            // Each customer is destroyed before the list is cleared.
            c.DestroyZombie();
        }
        customerList.Clear();
    }

    public void SetZombiesOnFire()
    {
        foreach (Customer c in customerList)
        {
            // Customers still at a grave or already run away are disabled instead of burning.
            if(c._state != CustomerState.ATGRAVE && c._state != CustomerState.RUNAWAY) 
            {
                c.PlayBurningAnimation();
            }
            else
            {
                c.DisableZombie();
            }
        }
    }

    public void EndWhackB()
    {
        foreach (Customer c in customerList)
        {
            // Only visible customers play the burning animation, but every customer is set to
            // FINISHED.
            if(c._entity._as.GetVisibility())
            {
                c.PlayBurningAnimation();
            }
            c.SetState(CustomerState.FINISHED);
        }
    }

    public void HideTexts()
    {
        foreach (Customer c in customerList)
        {
            // Each customer's pending interpolation texts are skipped.
            foreach (InterpolationText txt in c._textList)
            {
                txt.Skip();
            }
        }
    }
}
