/*
 * Turns controller option XML into arrays, reads version strings through native interop, and
 * exposes controller events whose handlers are kept in StaticDelegate lists. Each event pairs a
 * private lock object, a handler list field and a subscription field. The add accessor registers a
 * subscription with _eServer only when the first handler arrives and adds later handlers to the
 * existing list. The remove accessor unsubscribes and clears the subscription once the list
 * becomes empty. When _eServer is null, add registers nothing. Caught exceptions go to
 * ExceptionHelp, and a GeneralException from subscribing is passed to ReThrowException.
 */
using System;
using DRAVEVIO.Robotics;
using System.Runtime.Remoting;
using DRAVEVIO.Robotics.Dcl.Internal;
using System.Collections;
using System.Xml;

namespace DRAVEVIO.Robotics.Dcl
{
    public partial class Controller : DRAVEVIO.Robotics.Dcl.DclBase, System.IDisposable
    {
        /// <summary>
        /// Reads nested SubOption elements recursively from the reader's current position, and
        /// stops at the closing Option, AdditionalOption or SubOption element.
        /// </summary>
        private Option[] GetSubOptions(XmlTextReader reader)
        {
            // Starts as null and becomes an empty array before any parsing. If a later step throws
            // and GenerateException returns, the caller still gets an empty array rather than
            // null.
            Option[] newarr = null;

            try
            {
                newarr = new Option[0];

                string name;
                ArrayList options = new ArrayList();
                // The reader is shared with the recursive calls, and each recursive call consumes
                // its own subtree. For <SubOption descr="B"><SubOption
                // descr="C"></SubOption></SubOption></Option>, the B call recurses for C. That
                // call reads C's end tag and returns an empty array. The B call then reads its own
                // end tag and returns [C], and the outer call stops at </Option> with [B].
                while (reader.Read())
                {
                    if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "SubOption"))
                    {
                        // GetAttribute yields null when the element has no descr attribute, so the
                        // Option is then built with a null name.
                        name = reader.GetAttribute("descr");
                        // Recursing before building the Option means every nested level is fully
                        // read and attached as children of this SubOption.
                        Option[] subOptions = GetSubOptions(reader);
                        Option o = new Option(name, subOptions);
                        options.Add(o);
                    }
                    // A closing SubOption ends the call made for that SubOption, so its siblings
                    // are collected by the caller; the closing tag the recursive call stopped at
                    // ends only that call.
                    else if ((reader.NodeType == XmlNodeType.EndElement) && ((reader.Name == "Option") || (reader.Name == "AdditionalOption") || (reader.Name == "SubOption")))
                        break;
                }
                // Copies the untyped ArrayList into a typed array, which is empty when no
                // SubOption was found.
                newarr = ToOptionArray(options);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetSubOptions", e);
            }
            return newarr;
        }

        /// <summary>
        /// Returns an empty array for a null or empty list, never null unless the cast loop throws.
        /// Any element that is not a string makes the cast throw, and that exception is passed to
        /// GenerateException.
        /// </summary>
        private System.String[] ToStringArray(ArrayList list)
        {
            System.String[] newarr = null;
            try
            {
                // The empty-array default is set before the null and count check, so both cases
                // share one result.
                newarr = new String[0];
                if (list != null && list.Count > 0)
                {
                    newarr = new String[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Copies in list order, so index i of the result matches index i of the
                        // list.
                        newarr[i] = (string)list[i];
                    }
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "ToStringArray", e);
            }
            return newarr;
        }

        /// <summary>
        /// Same copy pattern as ToStringArray but for Option elements; an element of another type
        /// makes the cast throw and is reported through GenerateException.
        /// </summary>
        private Controller.Option[] ToOptionArray(ArrayList list)
        {
            Controller.Option[] newarr = null;
            try
            {
                newarr = new Option[0];
                if (list != null && list.Count > 0)
                {
                    newarr = new Option[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        newarr[i] = (Option)list[i];
                    }
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "ToOptionArray", e);
            }
            return newarr;
        }

        /// <summary>
        /// Same copy pattern for Grant elements: a null or empty list gives an empty array, and a
        /// wrong element type is reported through GenerateException.
        /// </summary>
        private Controller.Grant[] ToGrantArray(ArrayList list)
        {
            Controller.Grant[] newarr = null;
            try
            {
                newarr = new Grant[0];
                if (list != null && list.Count > 0)
                {
                    newarr = new Grant[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        newarr[i] = (Grant)list[i];
                    }
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "ToGrantArray", e);
            }
            return newarr;
        }

        /// <summary>
        /// Builds the list of descr values for Option and AdditionalOption elements in an XML
        /// string. It loops while XmlParser.FindElement returns true and collects the name each
        /// call outputs, in the order they are found.
        /// </summary>
        private string[] GetOptions(string info)
        {
            XmlTextReader reader = null;
            string[] newarr = null;
            try
            {
                ArrayList names = new ArrayList();
                newarr = new String[0];
                // When CreateReader returns null, the method skips parsing and returns the empty
                // array set just above.
                reader = XmlParser.CreateReader(info);
                if (reader != null)
                {
                    string name;
                    while (XmlParser.FindElement(reader, new string[] { "Option", "AdditionalOption" }, "descr", out name))
                    {
                        names.Add(name);
                    }
                    // Converts only after the loop ends, so a failure mid-loop goes to the catch
                    // and the result stays empty.
                    newarr = ToStringArray(names);
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetOptions", e);
            }
            finally
            {
                // Runs in finally so the reader is closed on both the normal path and after an
                // exception.
                if (reader != null)
                    reader.Close();
            }
            return newarr;
        }

        /// <summary>
        /// Reads a version string through the native AdaptController layer using this controller's
        /// _clientId. A null or empty systemName selects the plain call, and any other name selects
        /// the Ex variant that also passes the system name.
        /// </summary>
        private string GetVersionInfo(string systemName, Controller.VersionInfo infoType)
        {
            string info = String.Empty;

            int err = 0;
            try
            {
                // The pointer starts at zero so a call that succeeds without returning a string
                // leaves info as String.Empty.
                IntPtr bStr = IntPtr.Zero;
                if (String.IsNullOrEmpty(systemName))
                    err = AdaptController.GetVersionInfo(_clientId, infoType, out bStr);
                else
                    err = AdaptController.GetVersionInfoEx(_clientId, systemName, infoType, out bStr);
                // The native string is copied into a managed string first and only then released
                // with FreeString. Reversing the two calls would read freed memory.
                if (err >= 0 && (bStr != IntPtr.Zero))
                {
                    info = System.Runtime.InteropServices.Marshal.PtrToStringUni(bStr);
                    AdaptController.FreeString(bStr);
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetVersionInfo", e);
            }
            // This check sits after the try/catch, so the error it raises is not caught by the
            // catch above. It reports the negative return code together with the last error text
            // fetched for that code.
            if (err < 0)
            {
                // The array passed here holds one code, DCLCONT_NOTSUPPORTED, and is handed to
                // GenerateException along with the return code.
                ExceptionHelp.GenerateException(this, "GetVersionInfo", (ReturnCodeRobAPI)err,
                    new ReturnCodeRobAPI[] { ReturnCodeRobAPI.DCLCONT_NOTSUPPORTED }, AdaptController.GetLastError(_clientId, err));
            }

            return info;
        }

        /// <summary>
        /// Retrieves the version name of a product
        /// </summary>
        /// <param name="productName">The product for which the information shall be retrieved. The name should be treated as case sensitive.</param>
        /// <returns>A string, representing the version name of the given product.</returns>
        public string GetProductVersionName(string productName)
        {
            string versionName = String.Empty;
            try
            {
                // Puts the product name inside double quotes after -Name so a name containing
                // spaces reaches the server as one argument.
                string argument = "-Name \"" + productName + "\"";
                _cServer.Get(this.Url, "ProductVersionName", argument, out versionName);
                // Drops the first five characters of the server's reply and then trims whitespace.
                // A reply shorter than five characters makes Substring throw. If HandleException
                // then returns, the method returns the unstripped reply.
                versionName = versionName.Substring(5);
                versionName = versionName.Trim();
            }
            catch (System.Exception e)
            {
                // Unlike the private helpers, this public method reports through HandleException,
                // not GenerateException.
                ExceptionHelp.HandleException(this, "GetProductVersionName", e);
            }
            return versionName;
        }

        
        /// <summary>
        /// The event SafetyModeChange occurs when the safety mode of a controller changes.
        /// </summary>
        /// <remarks>
        /// Event handlers subscribing to this event must use the <see cref="SafetyModeChangeHandler"/> type
        /// delegate signature. Information about this event is passed in an instance of
        /// <see cref="SafetyModeTypeArgs"/> in the event arguments.
        /// </remarks>
        public event SafetyModeChangeHandler SafetyModeChange
        {

            // Whole add body runs under _lockSafetyMode, so a concurrent add or remove for this
            // event cannot see a half-built subscription.
            add
            {
                try
                {
                    lock (_lockSafetyMode)
                    {
                        // Without an event server the handler is dropped without an error.
                        if (_eServer != null)
                        {
                            // Only the first handler creates the SafetyModeStatus subscription. It
                            // passes 1000 and EventPriority.Normal and routes data to
                            // OnSafetyModeChange.
                            if (_evtSafetyMode == null)
                            {
                                _subSafetyMode = new DataSubscription(Url, "SafetyModeStatus", "", true,
                                    new DRAVEVIO.Robotics.Dcl.Internal.EventServerHandler(OnSafetyModeChange), 1000, EventPriority.Normal);
                                try
                                {
                                    // Subscribe takes the subscription by ref, so the server may
                                    // replace the object stored in _subSafetyMode.
                                    _eServer.Subscribe(ref _subSafetyMode);
                                    // The handler list is created only after Subscribe succeeds. A
                                    // failed subscribe leaves _evtSafetyMode null, so the next add
                                    // retries and overwrites _subSafetyMode.
                                    _evtSafetyMode = new StaticDelegate<SafetyModeChangeHandler>();
                                    _evtSafetyMode.Add(this, value);
                                }
                                catch (GeneralException ex)
                                {
                                    ExceptionHelp.ReThrowException(this, "add SafetyModeChange", ex);
                                }
                                catch (System.Exception e)
                                {
                                    ExceptionHelp.GenerateException(this, "add SafetyModeChange", e);
                                }
                            }
                            else
                            {
                                // Later handlers join the existing list, and no second
                                // subscription is made.
                                _evtSafetyMode.Add(this, value);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add SafetyModeChange", e);
                }
            }

            remove
            {
                try
                {
                    lock (_lockSafetyMode)
                    {
                        // Removing when no handler list exists does nothing.
                        if (_evtSafetyMode != null)
                        {
                            _evtSafetyMode.Remove(this, value);
                            // The list is set to null as soon as it empties. That null both
                            // triggers the unsubscribe below and makes the next add start a fresh
                            // subscription.
                            if (_evtSafetyMode.Size == 0)
                                _evtSafetyMode = null;
                            if (_evtSafetyMode == null)
                            {
                                // When _eServer is null the unsubscribe is skipped, but the field
                                // is still cleared.
                                if (_eServer != null && _subSafetyMode != null)
                                    _eServer.Unsubscribe(_subSafetyMode);
                                _subSafetyMode = null;
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove SafetyModeChange", e);
                }
            }
        }

        /// <summary>
        /// The event OperatingModeChange occurs when the operation mode (e.g. Auto, Manual) of a controller changes.
        /// </summary>
        /// <remarks>
        /// Event handlers subscribing to this event must use the <see cref="OperatingModeChangeHandler"/> type
        /// delegate signature. Information about this event is passed in an instance of
        /// <see cref="OperatingModeTypeArgs"/> in the event arguments.
        /// </remarks>
        public event OperatingModeChangeHandler OperatingModeChange
        {

            add
            {
                try
                {
                    lock (_lockMode)
                    {
                        if (_eServer != null)
                        {
                            if (_evtMode == null)
                            {
                                // A negative _clientIdSubscription means no separate connection
                                // exists for this event. Connect then opens one for Url and writes
                                // the new id through ref. This connection is separate from
                                // _clientId, which GetVersionInfo uses.
                                if (_clientIdSubscription < 0)
                                {

                                    uint netId = 0;
                                    ControllerType type = ControllerType.Unknown;
                                    BootLevel bootLevel = BootLevel.Unknown;
                                    // Connect fills the network id, controller type and boot level,
                                    // which are not used here.
                                    int err = AdaptController.Connect(this.Url, ref _clientIdSubscription,
                                        ref netId, ref type, ref bootLevel);

                                    // A negative Connect result goes to GenerateException with the
                                    // general last-error text for that code.
                                    if (err < 0)
                                    {
                                        ExceptionHelp.GenerateException(this, "add OperatingModeChange",
                                            (ReturnCodeRobAPI)err, null, AdaptController.GetLastErrorGeneral(err));
                                    }
                                }
                                // The Mode subscription is built after the connection step and
                                // passes no numeric or priority arguments.
                                _subMode = new DataSubscription(Url, "Mode", "", true,
                                    new DRAVEVIO.Robotics.Dcl.Internal.EventServerHandler(OnModeChange));
                                try
                                {
                                    // If Subscribe fails here, the connection opened above stays
                                    // open with its id stored. The next first add therefore skips
                                    // Connect and only retries the subscription.
                                    _eServer.Subscribe(ref _subMode);
                                    _evtMode = new StaticDelegate<OperatingModeChangeHandler>();
                                    _evtMode.Add(this, value);
                                }
                                catch (GeneralException ex)
                                {
                                    ExceptionHelp.ReThrowException(this, "add OperatingModeChange", ex);
                                }
                                catch (System.Exception e)
                                {
                                    ExceptionHelp.GenerateException(this, "add OperatingModeChange", e);
                                }
                            }
                            else
                            {
                                // Further handlers share the existing Mode subscription and
                                // connection.
                                _evtMode.Add(this, value);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add OperatingModeChange", e);
                }
            }

            remove
            {
                try
                {
                    lock (_lockMode)
                    {
                        if (_evtMode != null)
                        {
                            // Removing a handler that was never added leaves the list size
                            // unchanged, so nothing is torn down.
                            _evtMode.Remove(this, value);
                            if (_evtMode.Size == 0)
                                _evtMode = null;
                            if (_evtMode == null)
                            {
                                if (_eServer != null && _subMode != null)
                                    _eServer.Unsubscribe(_subMode);
                                _subMode = null;
                                // Closes the connection opened by add and resets the id to -1. The
                                // next first add then connects again instead of reusing a closed
                                // id.
                                if (_clientIdSubscription >= 0)
                                { 
                                  
                                    AdaptController.Disconnect(_clientIdSubscription);
                                    _clientIdSubscription = -1;
                                }

                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove OperatingModeChange", e);
                }
            }
        }
        /// <summary>
        /// The event StateChange occurs when the state (e.g. Emergency Stop, Motors On) of a controller changes.
        /// </summary>
        /// <remarks>
        /// Event handlers subscribing to this event must use the <see cref="StateChangeHandler"/> type
        /// delegate signature. Information about this event is passed in an instance of
        /// <see cref="StateTypeArgs"/> in the event arguments.
        /// </remarks>
        public event StateChangeHandler StateChange
        {

            add
            {
                try
                {
                    lock (_lockState)
                    {
                        // Like the other events, nothing is registered when no event server is
                        // present.
                        if (_eServer != null)
                        {
                            if (_evtState == null)
                            {
                                // The first handler creates the State subscription routed to
                                // OnStateChange, with no numeric or priority arguments.
                                _subState = new DataSubscription(Url, "State", "", true,
                                    new DRAVEVIO.Robotics.Dcl.Internal.EventServerHandler(OnStateChange));
                                try
                                {
                                    // _evtState is created after Subscribe returns. If the
                                    // subscribe throws, the list stays null and the next add tries
                                    // again.
                                    _eServer.Subscribe(ref _subState);
                                    _evtState = new StaticDelegate<StateChangeHandler>();
                                    _evtState.Add(this, value);
                                }
                                catch (GeneralException ex)
                                {
                                    ExceptionHelp.ReThrowException(this, "add StateChange", ex);
                                }
                                catch (System.Exception e)
                                {
                                    ExceptionHelp.GenerateException(this, "add StateChange", e);
                                }
                            }
                            else
                            {
                                // Handlers after the first are added to the existing list, and no
                                // server call is made.
                                _evtState.Add(this, value);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add StateChange", e);
                }
            }

            remove
            {
                try
                {
                    lock (_lockState)
                    {
                        if (_evtState != null)
                        {
                            // After the last handler leaves, the State subscription is
                            // unsubscribed and _subState is cleared.
                            _evtState.Remove(this, value);
                            if (_evtState.Size == 0)
                                _evtState = null;
                            if (_evtState == null)
                            {
                                if (_eServer != null && _subState != null)
                                    _eServer.Unsubscribe(_subState);
                                // Cleared even when _eServer is null, so a later first add builds
                                // a new subscription.
                                _subState = null;
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove StateChange", e);
                }
            }
        }

        /// <summary>
        /// The event EnergyStateChange occurs when the energy state (e.g Energy Save On /Energy Save Off) of a controller changes.
        /// </summary>
        public event EnergyStateChangeHandler EnergyStateChange
        {

            add
            {
                try
                {
                    lock (_lockEnergyState)
                    {
                        if (_eServer != null)
                        {
                            // Add works on local copies and writes both fields back only at the
                            // end of the block. The fields therefore change after the
                            // StaticDelegate already holds the handler.
                            var myEvtEnergyState = _evtEnergyState;
                            var mySubEnergyState = _subEnergyState;
                            if (myEvtEnergyState == null)
                            {
                                // The first handler creates the SysEnergyStateSub subscription
                                // routed to OnEnergyStateChange.
                                mySubEnergyState = new DataSubscription(Url, "SysEnergyStateSub", "", true,
                                    new DRAVEVIO.Robotics.Dcl.Internal.EventServerHandler(OnEnergyStateChange));
                                try
                                {
                                    // The local is passed by ref, so any replacement the server
                                    // makes is what gets stored in _subEnergyState below.
                                    _eServer.Subscribe(ref mySubEnergyState);
                                    myEvtEnergyState = new StaticDelegate<EnergyStateChangeHandler>();
                                    myEvtEnergyState.Add(this, value);
                                }
                                catch (GeneralException ex)
                                {
                                    ExceptionHelp.ReThrowException(this, "add EnergyStateChange", ex);
                                }
                                catch (System.Exception e)
                                {
                                    ExceptionHelp.GenerateException(this, "add EnergyStateChange", e);
                                }
                            }
                            else
                            {
                                myEvtEnergyState.Add(this, value);
                            }
                            // Reached on both the first-handler and later-handler paths. On the
                            // later path it writes back the unchanged values.
                            _subEnergyState = mySubEnergyState;
                            _evtEnergyState = myEvtEnergyState;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add EnergyStateChange", e);
                }
            }

            remove
            {
                try
                {
                    lock (_lockEnergyState)
                    {
                         // Remove also copies both fields to locals and writes the handler list
                         // back at the end.
                         var myEvtEnergyState = _evtEnergyState;
                         var mySubEnergyState = _subEnergyState;
                         if (myEvtEnergyState != null)
                        {
                            myEvtEnergyState.Remove(this, value);
                            if (myEvtEnergyState.Size == 0)
                                myEvtEnergyState = null;
                            // Once the local list is null, the subscription is unsubscribed and
                            // both the field and the local are cleared.
                            if (myEvtEnergyState == null)
                            {
                                if (_eServer != null && mySubEnergyState != null)
                                    _eServer.Unsubscribe(mySubEnergyState);
                                _subEnergyState = null;
                                mySubEnergyState = null;
                            }
                        }
                        // Writes back null after the last handler leaves, or the same list when
                        // handlers remain.
                        _evtEnergyState = myEvtEnergyState;
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove EnergyStateChange", e);
                }
            }
        }

        /// <summary>
        /// Raised with the speed adjustment data delivered by the SpeedAdjust subscription.
        /// Handlers are kept and cleaned up the same way as the other events here.
        /// </summary>
        public event SpeedChangeHandler SpeedRatioChange
        {

            add
            {
                try
                {
                    lock (_lockSpeedChange)
                    {
                        if (_eServer != null)
                        {
                            if (_evtSpeed == null)
                            {
                                // The first handler creates the SpeedAdjust subscription routed to
                                // OnSpeedChange, passing 0 as its numeric argument.
                                _subSpeed = new DataSubscription(Url, "SpeedAdjust", "", true,
                                    new DRAVEVIO.Robotics.Dcl.Internal.EventServerHandler(OnSpeedChange), 0);

                                try
                                {
                                    // Only GeneralException is caught around this call. Any other
                                    // exception from Subscribe or from creating the list reaches
                                    // the outer catch and GenerateException.
                                    _eServer.Subscribe(ref _subSpeed);
                                    _evtSpeed = new StaticDelegate<SpeedChangeHandler>();
                                    _evtSpeed.Add(this, value);
                                }
                                catch (GeneralException ex)
                                {
                                    ExceptionHelp.ReThrowException(this, "add SpeedRatioChange", ex);
                                }
                            }
                            else
                            {
                                // Later handlers share the one SpeedAdjust subscription.
                                _evtSpeed.Add(this, value);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add SpeedRatioChange", e);
                }
            }

            remove
            {
                try
                {
                    lock (_lockSpeedChange)
                    {
                        if (_evtSpeed != null)
                        {
                            // When the list empties, the SpeedAdjust subscription is unsubscribed
                            // and _subSpeed is cleared.
                            _evtSpeed.Remove(this, value);
                            if (_evtSpeed.Size == 0)
                                _evtSpeed = null;
                            if (_evtSpeed == null)
                            {
                                if (_eServer != null && _subSpeed != null)
                                    _eServer.Unsubscribe(_subSpeed);
                                // Cleared even without an event server, so the next first add
                                // starts over.
                                _subSpeed = null;
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove SpeedRatioChange", e);
                }
            }
        }

        /// <summary>
        /// The event NetConnection occurs when the network connection status of a controller changes.
        /// </summary>
        /// <remarks>
        /// Event handlers subscribing to this event must use the <see cref="ConnectionHandler"/> type
        /// delegate signature. Information about this event is passed in an instance of <see cref="ConnectionArgs"/>
        /// in the event arguments.
        /// </remarks>
        public event ConnectionHandler NetConnection
        {
            add
            {
                try
                {
                    lock (_lockNetConnection)
                    {
                        // Nothing is registered without an event server, matching the other
                        // events.
                        if (_eServer != null)
                        {
                            if (_evtNetConnection == null)
                            {
                                // set filter to high so the dcl-lib doesn't route the event to this controller.
                                // It will most likely not be delivered since the controller doesn't exist at registrationtime.
                                _subNetscanHoldRef = new Subscription(SubscriptionType.Netscan, 0, this.OnNet, 0,
                                    false, EventPriority.High);
                                // The Subscription is held strongly only by _subNetscanHoldRef;
                                // _subNetscan just points at it weakly, so remove reads the target
                                // back through this weak reference and may find it already gone.
                                _subNetscan = new System.WeakReference(_subNetscanHoldRef); // make a weak reference between this 
                                    //hold and the a static variable that contains the real subscription

                                try
                                {

                                    // _subNetscan was created from the object before this call.
                                    // Remove later unsubscribes whatever that weak reference still
                                    // points to, not anything the server writes back through ref.
                                    _eServer.SubscribeNet(ref _subNetscanHoldRef);
                                    // The handler list is created only after SubscribeNet returns.
                                    // On failure it stays null, and the next add builds a new
                                    // Netscan subscription.
                                    _evtNetConnection = new StaticDelegate<ConnectionHandler>();
                                    _evtNetConnection.Add(this, value);
                                }
                                catch (GeneralException ex)
                                {
                                    ExceptionHelp.ReThrowException(this, "add NetConnection", ex);
                                }
                            }
                            else
                            {
                                // Later handlers share the single Netscan subscription.
                                _evtNetConnection.Add(this, value);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add NetConnection", e);
                }
            }

            remove
            {
                try
                {
                    lock (_lockNetConnection)
                    {
                        if (_evtNetConnection != null)
                        {
                            // The list is cleared when its last handler goes, which enables the
                            // cleanup below.
                            _evtNetConnection.Remove(this, value);
                            if (_evtNetConnection.Size == 0)
                                _evtNetConnection = null;
                        }
                        // This check sits outside the previous block, so cleanup also runs when no
                        // list exists, for example after a failed add. It releases any leftover
                        // subscription references.
                        if (_evtNetConnection == null)
                        {
                            if (_eServer != null)
                            {
                                Subscription subscription = null;
                                // Target returns null once the subscription has been garbage
                                // collected, and then no Unsubscribe call is made.
                                if (_subNetscan != null)
                                    subscription = (Subscription)_subNetscan.Target;
                                if (subscription != null)
                                {
                                    _eServer.Unsubscribe(subscription);
                                }
                            }
                            _subNetscan = null; // this will now remove the "real" subscription
                            _subNetscanHoldRef = null; // this will allow garbage collection of the "hold" subscription
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove NetConnection", e);
                }
            }
        }


        /// <summary>
        /// The event Connection occurs when the connection status of a controller changes.
        /// </summary>
        /// <remarks>
        /// Event handlers subscribing to this event must use the <see cref="ConnectionHandler"/> type
        /// delegate signature. Information about this event is passed in an instance of <see cref="ConnectionArgs"/>
        /// in the event arguments.
        /// </remarks>
        public event ConnectionHandler Connection
        {

            add
            {
                try
                {
                    lock (_lockConnection)
                    {
                        // As with the other events, add has no effect when _eServer is null.
                        if (_eServer != null)
                        {
                            if (_evtConnection == null)
                            {
                                // the operationcode 13 means the same as if the Subscription was of type Mode,
                                // but a Mode subscription can require a lot of DCOM traffic if alot of controllers have the same controlGw as master
                                _subConnection = new Subscription(SubscriptionType.Secondary, 13, OnConnect,
                                    (uint)int.MaxValue, true, EventPriority.High); // high priority will set the event routing direct to the client application
                                try
                                {
                                    // Registered through SubscribeNet, as for NetConnection,
                                    // rather than Subscribe.
                                    _eServer.SubscribeNet(ref _subConnection);
                                    // The list exists only after a successful SubscribeNet. A
                                    // GeneralException leaves it null, and the next add retries.
                                    _evtConnection = new StaticDelegate<ConnectionHandler>();
                                    _evtConnection.Add(this, value);
                                }
                                catch (GeneralException ex)
                                {
                                    ExceptionHelp.ReThrowException(this, "add Connection", ex);
                                }
                            }
                            else
                            {
                                // Further handlers join the existing list without touching the
                                // server.
                                _evtConnection.Add(this, value);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add Connection", e);
                }
            }

            remove
            {
                try
                {
                    lock (_lockConnection)
                    {
                        if (_evtConnection != null)
                        {
                            _evtConnection.Remove(this, value);
                            if (_evtConnection.Size == 0)
                                _evtConnection = null;
                        }
                        // Cleanup runs whenever the list is null, even if this call removed
                        // nothing. A subscription left by a failed add is therefore unsubscribed
                        // and cleared here.
                        if (_evtConnection == null)
                        {
                            if (_eServer != null && _subConnection != null)
                            {
                                _eServer.Unsubscribe(_subConnection);
                            }
                            _subConnection = null;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove Connection", e);
                }
            }
        }

        /// <summary>
        /// The event MasterShipOtherClient occurs when another client requests mastership over a controller or specific resource.
        /// </summary>
        /// <remarks>
        /// Event handlers subscribing to this event must use the <see cref="MastershipPrivilegesHandler"/> type
        /// delegate signature. Information about this event is passed in an instance of
        /// <see cref="MastershipPrivilegesArgs"/> in the event arguments.
        /// </remarks>
        public event MastershipPrivilegesHandler MasterShipOtherClient
        {
            add
            {
                try
                {
                    lock (_lockManReqPriv)
                    {
                        if (_eServer != null)
                        {
                            if (_evtManRequestPriv == null)
                            {
                                // The first handler creates the RMMPRequest subscription routed to
                                // OnMastershipRequest. It passes 10000000, EventFilter.Changed and
                                // EventPriority.BelowNormal.
                                _subManPrivRequest = new DataSubscription(Url, "RMMPRequest", "", true,
                                    new DRAVEVIO.Robotics.Dcl.Internal.EventServerHandler(OnMastershipRequest), 10000000,
                                    EventFilter.Changed, EventPriority.BelowNormal);

                                try
                                {
                                    _eServer.Subscribe(ref _subManPrivRequest);
                                    // A GeneralException while creating or filling the list undoes
                                    // the subscription just made and clears both subscription
                                    // fields. It goes to TraceHandledSystemExceptions instead of
                                    // ReThrowException, so this handler is not registered and the
                                    // add returns.
                                    try
                                    {
                                        _evtManRequestPriv = new StaticDelegate<MastershipPrivilegesHandler>();
                                        _evtManRequestPriv.Add(this, value);
                                    }
                                    catch (GeneralException ex)
                                    {
                                        _eServer.Unsubscribe(_subManPrivRequest);
                                        _subManPrivRequest = null;
                                        // _subManPrivState is never assigned in this file. Here
                                        // and in remove it is only unsubscribed when set, then
                                        // cleared.
                                        _subManPrivState = null;
                                        ExceptionHelp.TraceHandledSystemExceptions(this, "add MasterShipOtherClient", ex);
                                    }
                                }
                                catch (GeneralException ex)
                                {
                                    // This catch covers only a GeneralException from Subscribe
                                    // itself. The inner handler covers the list creation.
                                    ExceptionHelp.ReThrowException(this, "add MasterShipOtherClient", ex);
                                }
                            }
                            else
                            {
                                // Later handlers are added to the existing list, and no new
                                // RMMPRequest subscription is made.
                                _evtManRequestPriv.Add(this, value);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add MasterShipOtherClient", e);
                }
            }

            remove
            {
                try
                {
                    lock (_lockManReqPriv)
                    {
                        if (_evtManRequestPriv != null)
                        {
                            _evtManRequestPriv.Remove(this, value);
                            if (_evtManRequestPriv.Size == 0)
                                _evtManRequestPriv = null;
                        }
                        // Cleanup runs whenever the list is null, including when this call found
                        // no list at all.
                        if (_evtManRequestPriv == null)
                        {
                            // Both mastership subscriptions are unsubscribed only when an event
                            // server exists. The fields are cleared in either case.
                            if (_eServer != null)
                            {
                                if (_subManPrivRequest != null)
                                    _eServer.Unsubscribe(_subManPrivRequest);
                                if (_subManPrivState != null)
                                    _eServer.Unsubscribe(_subManPrivState);
                            }
                            _subManPrivRequest = null;
                            _subManPrivState = null;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove MasterShipOtherClient", e);
                }
            }
        }


        /// <summary>
        /// The event SystemDiagnosticsFinished occurs when the dianostics is downloaded from a Controller.
        /// </summary>
        /// <remarks>
        /// Event handlers subscribing to this event must use the <see cref="SystemDiagnosticsEventHandler"/> type
        /// delegate signature. Information about this event is passed in an instance of
        /// <see cref="SystemDiagnosticsEventArgs"/> in the event arguments.
        /// </remarks>
        public event SystemDiagnosticsEventHandler SystemDiagnosticsFinished
        {
            add
            {
                try
                {
                    lock (_lockSystemDiagnostics)
                    {
                        if (_eServer != null)
                        {
                            if (_evtSystemDiagnostics == null)
                            {
                                // The first handler creates the SystemDiagnostics subscription
                                // routed to OnSystemDiagnosticsEvent. It passes 0,
                                // EventFilter.Changed and true.
                                _subSystemDiagnostics = new DataSubscription(Url, "SystemDiagnostics", "", true,
                                    new DRAVEVIO.Robotics.Dcl.Internal.EventServerHandler(OnSystemDiagnosticsEvent), 0,
                                    EventFilter.Changed, true);
                                try
                                {
                                    // The handler list is created only after Subscribe succeeds. A
                                    // failure leaves it null so the next add retries.
                                    _eServer.Subscribe(ref _subSystemDiagnostics);
                                    _evtSystemDiagnostics = new StaticDelegate<SystemDiagnosticsEventHandler>();
                                    _evtSystemDiagnostics.Add(this, value);
                                }
                                catch (GeneralException ex)
                                {
                                    ExceptionHelp.ReThrowException(this, "add SystemDiagnosticsFinished", ex);
                                }
                                catch (System.Exception e)
                                {
                                    ExceptionHelp.GenerateException(this, "add SystemDiagnosticsFinished", e);
                                }
                            }
                            else
                            {
                                // Later handlers share the existing SystemDiagnostics
                                // subscription.
                                _evtSystemDiagnostics.Add(this, value);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add SystemDiagnosticsFinished", e);
                }
            }

            remove
            {
                try
                {
                    lock (_lockSystemDiagnostics)
                    {
                        if (_evtSystemDiagnostics != null)
                        {
                            _evtSystemDiagnostics.Remove(this, value);
                            if (_evtSystemDiagnostics.Size == 0)
                                _evtSystemDiagnostics = null;
                        }
                        // Cleanup runs whenever the list is null, even if no list existed before
                        // this call.
                        if (_evtSystemDiagnostics == null)
                        {
                            // Unsubscribes only when both the server and the subscription exist,
                            // then clears the field in every case.
                            if (_eServer != null && _subSystemDiagnostics != null)
                                _eServer.Unsubscribe(_subSystemDiagnostics);
                            _subSystemDiagnostics = null;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove SystemDiagnosticsFinished", e);
                }
            }
        }

        /// <summary>
        /// The event BackupFinished occurs when the creation/checkout/restore of a backup from a Controller is finished.
        /// </summary>
        /// <remarks>
        /// Event handlers subscribing to this event must use the <see cref="BackupEventHandler"/> type
        /// delegate signature. Information about this event is passed in an instance of
        /// <see cref="BackupEventArgs"/> in the event arguments.
        /// </remarks>
        public event BackupEventHandler BackupFinished
        {
            add
            {
                try
                {
                    lock (_lockBackup)
                    {
                        if (_eServer != null)
                        {
                            if (_evtBackup == null)
                            {
                                // The first handler creates the BackupSub subscription routed to
                                // OnBackupEvent. It passes int.MaxValue cast to uint and
                                // EventFilter.Changed.
                                _subBackup = new DataSubscription(Url, "BackupSub", "", true,
                                    new DRAVEVIO.Robotics.Dcl.Internal.EventServerHandler(OnBackupEvent), (uint)int.MaxValue, EventFilter.Changed);
                                try
                                {
                                    // Subscribe may replace _subBackup through ref. The handler
                                    // list is created only after it returns without throwing.
                                    _eServer.Subscribe(ref _subBackup);
                                    _evtBackup = new StaticDelegate<BackupEventHandler>();
                                    _evtBackup.Add(this, value);
                                }
                                catch (GeneralException ex)
                                {
                                    ExceptionHelp.ReThrowException(this, "add BackupFinished", ex);
                                }
                                catch (System.Exception e)
                                {
                                    ExceptionHelp.GenerateException(this, "add BackupFinished", e);
                                }
                            }
                            else
                            {
                                // Handlers after the first share the one BackupSub subscription.
                                _evtBackup.Add(this, value);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add BackupFinished", e);
                }
            }

            remove
            {
                try
                {
                    lock (_lockBackup)
                    {
                        if (_evtBackup != null)
                        {
                            _evtBackup.Remove(this, value);
                            if (_evtBackup.Size == 0)
                                _evtBackup = null;
                        }
                        // Cleanup runs whenever the list is null, so a subscription left by a
                        // failed add is also released here.
                        if (_evtBackup == null)
                        {
                            if (_eServer != null && _subBackup != null)
                                _eServer.Unsubscribe(_subBackup);
                            // Cleared even without an event server, so the next first add creates
                            // a new subscription.
                            _subBackup = null;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove BackupFinished", e);
                }
            }
        }
       
    }  // Class controller

}    //namespace DRAVEVIO.Robotics.Dcl
