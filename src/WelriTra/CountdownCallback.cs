/*
 * Runs a batch of added actions and calls a completion action once each has signalled. Signal
 * decrements the count and fires completion on reaching zero. Cancel sets the count to -1 so later
 * signals never reach zero.
 */
using System;
using System.Collections.Generic;

namespace WelriTra
{
    public class CountdownCallback
    {
        int _countdown;
        Action _onCompleted;
        List<Action> _actions = new List<Action>();
        
        public void Add(Action action){
            _countdown++;
            _actions.Add(action);
        }
        
        public void Execute(Action onCompleted){
            // Stored before the actions run, so an action that signals synchronously can still
            // complete the batch.
            _onCompleted = onCompleted;
            foreach(var action in _actions){
                action.Invoke();
            }
        }
        
        public void Signal(){
            _countdown--;
            if(_countdown == 0){
                _onCompleted.Invoke();
            }
        }
        
        public void Cancel(){
            _countdown = -1;
        }
    }
}
