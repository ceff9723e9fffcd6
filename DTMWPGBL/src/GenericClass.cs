/*
 * Waits until a set of named device features is initialized and reports the result through one
 * callback. VerifyFeatureRead fails at once for a null list, a missing controller chain or any
 * unknown feature name. Otherwise it subscribes to each feature not yet initialized and requests
 * its read, or answers true right away if none needed reading. Feature_OnFeatureRead then calls
 * the stored callback with true once every tracked feature reports initialized. Each new
 * VerifyFeatureRead call first unsubscribes and forgets the previous set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    public class GenericClass
    {
        #region Private Variables

        ILogger _Log = null;
        IWidgetController _Controller = null;
        /// <summary>
        /// Features this instance has subscribed to and is waiting on; each entry holds one
        /// OnFeatureRead subscription.
        /// </summary>
        List<SOLRELIO.Feature.IFeature> _Features = null;
        /// <summary>
        /// Stored so the event handler can report completion after VerifyFeatureRead has returned.
        /// </summary>
        ResultCallback _Callback = null;

        #endregion

        #region Public Methods

        public GenericClass(IWidgetController controller, ILogger logger)
        {
            _Controller = controller;
            _Log = logger;
            _Features = new List<SOLRELIO.Feature.IFeature>() {};

        }

       
        public void VerifyFeatureRead(ResultCallback callback, List<String> features)
        {
            ClearFeatures();
            _Callback = callback;
            if (features == null)
            {
                callback(false);
                return;
            }

            if ((_Controller == null) || (_Controller.Device == null) || (_Controller.Device.FeatureManager == null))
            {
                callback(false);
                return;
            }

           
            // Process Features
            List<string> pendingReads = new List<string>();
            // All names are checked before any read is requested, so one unknown name returns
            // false without starting reads. Features already initialized are neither tracked nor
            // read.
            foreach (string feature in features)
            {
                SOLRELIO.Feature.IFeature confFeature = _Controller.Device.FeatureManager.GetFeature(feature);
                if (confFeature == null)
                {
                    // Feature not available. Reject.
                    ClearFeatures();
                    callback(false);
                    return;
                }

                if (confFeature.IsInitialized == false)
                {
                    _Features.Add(confFeature);
                    confFeature.OnFeatureRead += new FeatureReadDelegate(Feature_OnFeatureRead);
                    pendingReads.Add(feature);
                }
            }

            // if there are no feature reads to be done, then return
            if (_Features.Count == 0)
            {
                // An empty list, or one whose features are all initialized, reports true
                // synchronously.
                callback(true);
            }
            else
            {
                foreach (string feature in pendingReads)
                {
                    _Controller.Device.FeatureManager.ReadFeature(feature);
                }
            }
        }

        private void ClearFeatures()
        {
            foreach (SOLRELIO.Feature.IFeature f in _Features)
            {
                // A new delegate over the same instance method compares equal, so this removes the
                // subscription added in VerifyFeatureRead.
                f.OnFeatureRead -= new FeatureReadDelegate(Feature_OnFeatureRead);
            }
            _Features.Clear();
        }

        public void Feature_OnFeatureRead(System.Object sender, SOLRELIO.Feature.FeatureChangedEventArgs args)
        {

         
            bool Verify;
            
            // Every event from a tracked feature rechecks the whole list. True is reported only
            // when none remains uninitialized; otherwise the handler waits for a later event.
            if (_Features.Where(F => F.IsInitialized == false).FirstOrDefault() == null)
            {
                Verify = true;
            }
            else
            {
                Verify = false;
            }

            if (Verify == true)
            {
                _Callback(true);
            }
            
        }

        #endregion
    }
}
