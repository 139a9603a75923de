/*
 * Wraps one Action, kept exactly as passed to the constructor.
 */
using System;
using UnityEngine;

namespace BRITENEX.MoviePlayer
{ 
    internal class MacOSEvent{
        public Action action;

        public MacOSEvent(Action action){
            this.action = action;
        }
    }
}
