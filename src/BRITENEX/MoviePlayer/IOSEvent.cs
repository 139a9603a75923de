/*
 * Holds one Action callback, stored as given by the constructor.
 */
using System;
using UnityEngine;

namespace BRITENEX.MoviePlayer
{ 
    internal class IOSEvent{
        public Action action;

        public IOSEvent(Action action){
            this.action = action;
        }
    }
}
