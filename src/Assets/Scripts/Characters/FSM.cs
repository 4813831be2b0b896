namespace FSM
{
    [System.Serializable]
    public class FiniteStateMachine { }

    [System.Serializable]
    public class SubStateMachine { }
}
