/*
 * Holds four settable integer timing values, with defaults of 120, 60, 15 and 15. Each property
 * just reads and writes its backing field with no range check, so zero or negative values are
 * accepted.
 */
using InstanceControllerWorker.ManageCommands;
using InstanceController.StateMachineDAL;
using InstanceControllerWorker.Properties;
using InstanceController.ConfigurationDAL;


namespace InstanceControllerWorker.DynaScale
{
    public class TimeDefinitions
    {
        private int _longInterval = 120;
        private int _shortInterval = 60;
        private int _fastAttack = 15;
        private int _spinUpDelay = 15;

        public int LongInterval { get { return _longInterval;} set{ _longInterval = value;} }
        public int ShortInterval { get { return _shortInterval; } set { _shortInterval = value; } }
        public int FastAttack { get { return _fastAttack; } set { _fastAttack = value; } }
        public int SpinUpDelay { get { return _spinUpDelay; } set { _spinUpDelay = value; } }
    }
}
