
/*
 * Shows a gyroscope controller's roll, pitch and yaw readings as a grid of three titled columns,
 * each with a compass and a numeric label. The constructor subscribes to the controller's
 * OnGyroscopeInfo event and Dispose unsubscribes. GetTestGPC creates the controls, and the event
 * handler updates them only once they exist. Each GetTestGPC call replaces the stored controls, so
 * updates go to the most recently built table.
 */
namespace Ozeki
{
    /// <summary>
    /// <para>Ozeki OzGyroscopeController GUI implementation</para>
    /// This code is demonstrating how you can use GPC class to create the gui representation of the device and how you can re-use that in your other applications.
    /// </summary>
    public class OzGPC_OzGyroscopeController : OzGPC_Device
    {
        private OzGPC_Label bolintas_roll_x;
        private OzGPC_Label emeles_pitch_y;
        private OzGPC_Label legyezes_yaw_z;

        private OzGPC_Compass controllerX;
        private OzGPC_Compass controllerY;
        private OzGPC_Compass controllerZ;


        private OzGyroscopeController _gyroscopeController;

        /// <summary>
        /// Keeps the controller so Dispose can detach the same handler that is attached here.
        /// </summary>
        public OzGPC_OzGyroscopeController(OzGyroscopeController gyroscopeControllerInstance)
            : base(gyroscopeControllerInstance)
        {
            _gyroscopeController = gyroscopeControllerInstance;
            _gyroscopeController.OnGyroscopeInfo += _gyroscopeController_OnGyroscopeInfo;
        }

        private void setLabelConntorller(OzGPC_Table table)
        {
            bolintas_roll_x = new OzGPC_Label("0");
            emeles_pitch_y = new OzGPC_Label("0");
            legyezes_yaw_z = new OzGPC_Label("0");

            // Uses the same size strings as the titles and compasses, so the three columns line
            // up.
            var sz = "120px";
            table.AddItem(bolintas_roll_x, sz, "auto");
            table.AddItem(emeles_pitch_y, sz, "auto");
            table.AddItem(legyezes_yaw_z, sz, "auto");
            table.AddRow();
        }



        private void addTableLabel(OzGPC_Table table, string label)
        {
            var sz = "120px";

            // The result is cast to OzGPC to reach its CSS, and CSSUpdate applies the changed
            // alignment.
            var title_bolintas_roll_x = table.AddItem_Label(label, sz, "auto");

            ((OzGPC)title_bolintas_roll_x).CSS.Text.TextAlign = TextAlign.Center;
            ((OzGPC)title_bolintas_roll_x).CSSUpdate();

        }



        private void addTableCompass(OzGPC_Table table)
        {
            var sz = "120px";

            controllerX = new OzGPC_Compass(sz);
            table.AddItem(controllerX, sz, "auto");

            controllerY = new OzGPC_Compass(sz);
            table.AddItem(controllerY, sz, "auto");

            controllerZ = new OzGPC_Compass(sz);
            table.AddItem(controllerZ, sz, "auto");
            table.AddRow();


        }

        /// <summary>
        /// Test implementation of the GPC.
        /// </summary>
        /// <returns>Gui elements to set and debug the running device.</returns>
        public override OzGPC GetTestGPC()
        {
            // Builds three rows in order: titles closed by the explicit AddRow, then compasses,
            // then value labels. Each of the last two helpers closes its own row. The labels are
            // created last, which the event handler relies on.
            var main = new OzGPC_Table();
            addTableLabel(main, "Bolintas (Roll,X)");
            addTableLabel(main, "Emeles (Pitch,Y)");
            addTableLabel(main, "Legyezes (Yaw,Z)");
            main.AddRow();
            addTableCompass(main);
            setLabelConntorller(main);


            return main;
        }


        /// <summary>
        /// Gyrodata events that arrive before GetTestGPC has created the labels and compasses are
        /// ignored. Each reading is treated as degrees for its compass.
        /// </summary>
        private void _gyroscopeController_OnGyroscopeInfo(object sender, OzGyroscopeEventArgs e)
        {
            // legyezes_yaw_z is the last of the six controls GetTestGPC assigns, so a non-null
            // value means every label and compass exists.
            if (legyezes_yaw_z == null)
                return;

            bolintas_roll_x.Text = e.Bolintas_roll_x.ToString();
            controllerX.Angle = OzRotation.Degrees(e.Bolintas_roll_x);
            ((OzGPC)bolintas_roll_x).Refresh();
            ((OzGPC)controllerX).Refresh();

            emeles_pitch_y.Text = e.Emeles_pitch_y.ToString();
            controllerY.Angle = OzRotation.Degrees(e.Emeles_pitch_y);
            ((OzGPC)emeles_pitch_y).Refresh();
            ((OzGPC)controllerY).Refresh();

            legyezes_yaw_z.Text = e.Legyezes_yaw_z.ToString();
            controllerZ.Angle = OzRotation.Degrees(e.Legyezes_yaw_z);
            ((OzGPC)legyezes_yaw_z).Refresh();
            ((OzGPC)controllerZ).Refresh();
          
        }

        public override void Dispose()
        {
            // Checked once without the lock for a quick return and again inside it, because
            // another thread may finish disposing between the two checks.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (_gyroscopeController != null)
                {
                    // Detaching before base.Dispose stops later gyrodata events from updating
                    // controls of a disposed panel.
                    _gyroscopeController.OnGyroscopeInfo -= _gyroscopeController_OnGyroscopeInfo;
                }

                base.Dispose();
            }
        }
    }
}
