/*
 * MyDevice holds the app-side state of one headset: EQ curves, the selected curve, ANC and amp
 * values, environment mode, settings and firmware version. The constructor builds six curves in
 * fixed order: Monitor (five Node(id) entries with freq 0), four presets, and one Customize curve
 * laid on freqList. CurEqMode reads EqModeList through CurEqIndex, so that index must stay inside
 * the list, 0..5 after construction. Node ids run 1..5 in every curve.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Java.Lang;
using Xamarin.Essentials;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace EarPhone
{
    public class MyDevice
    {
        public string DeviceKey; //设备唯一标识
        public Product curProduct;
        public const int MAX_EQ_NODE_COUNT = 5;
        /// <summary>
        /// Matches the position of the Customize curve, which the constructor adds sixth, at index
        /// 5.
        /// </summary>
        public const int FIRST_CUSTOM_EQ_MODE_INDEX = 5; //曲线1的Mode下标
        public const int FIRST_SYSTEM_EQ_MODE_ID = 2; //曲线1的ID值
        public List<EqMode> EqModeList;
        /// <summary>
        /// Default centre frequencies for custom nodes, indexed by node position 0..4. The array
        /// needs at least MAX_EQ_NODE_COUNT entries.
        /// </summary>
        public static readonly int[] freqList = new int[] { 31, 125, 500, 2000, 8000 };
        public MyDevice()
        {
            EqModeList = new List<EqMode>();
            EqMode monitor = new EqMode(0, "EqModeMonitor",EqType.System);
            for (int i = 1; i <= MAX_EQ_NODE_COUNT; i++)
            {
                monitor.listNodes.Add(new Node(i));
            }
            EqModeList.Add(monitor);

            EqMode pop = new EqMode(0,"EqModePop", EqType.System);
            pop.listNodes.Add(new Node(1, 135, 3.2f, 1.25f));
            pop.listNodes.Add(new Node(2, 500, 3.1f, 1.17f));
            pop.listNodes.Add(new Node(3, 1170, 1.8f, 0.25f));
            pop.listNodes.Add(new Node(4, 8000, 2.2f, 0.9f));
            // Each preset fills its fifth slot with Node(5), meaning freq 0, gain 0 and q 1, so
            // every curve has exactly MAX_EQ_NODE_COUNT nodes.
            pop.listNodes.Add(new Node(5));
            EqModeList.Add(pop);

            EqMode hifi = new EqMode(0,"EqModeHiFi", EqType.System);
            hifi.listNodes.Add(new Node(1, 80, 1.5f, 1.5f));
            hifi.listNodes.Add(new Node(2, 200, -2f, 5f));
            hifi.listNodes.Add(new Node(3, 1100, 3f, 1.5f));
            hifi.listNodes.Add(new Node(4, 800, 1.5f, 0.6f));
            hifi.listNodes.Add(new Node(5));
            EqModeList.Add(hifi);

            EqMode rock = new EqMode(0,"EqModeRock", EqType.System);
            rock.listNodes.Add(new Node(1, 40, 1.5f, 1.5f));
            rock.listNodes.Add(new Node(2, 100, 2f, 1.5f));
            rock.listNodes.Add(new Node(3, 1500, 2f, 1f));
            rock.listNodes.Add(new Node(4, 5500, 1.5f, 0.25f));
            rock.listNodes.Add(new Node(5));
            EqModeList.Add(rock);

            EqMode jazz = new EqMode(0,"EqModeJazz", EqType.System);
            jazz.listNodes.Add(new Node(1, 30, -3f, 1f));
            jazz.listNodes.Add(new Node(2, 200, 2f, 1.5f));
            jazz.listNodes.Add(new Node(3, 600, 2.5f, 1f));
            jazz.listNodes.Add(new Node(4, 6000, 1.5f, 0.25f));
            jazz.listNodes.Add(new Node(5));
            EqModeList.Add(jazz);

            EqMode custom = new EqMode(0,"EqModeCustom", EqType.Customize);
            for (int i = 0; i < MAX_EQ_NODE_COUNT; i++)
            {
                // Node i+1 sits on freqList[i] with flat gain. For example, node 3 is 500 Hz at 0
                // gain.
                custom.listNodes.Add(new Node(i + 1, freqList[i], 0f, MainPageThree.defaultQ));
            }

            EqModeList.Add(custom);



            // Starts on Monitor, index 0.
            CurEqIndex = 0;
        }
        /// <summary>
        /// 重置当前自定义EQ
        /// </summary>
        public void resetCurCustomizeMode()
        {
            // Works on whichever curve is current, whatever its type. It needs at least five nodes
            // there or indexing throws.
            EqMode curMode = EqModeList[CurEqIndex];
            for (int i = 0; i < MAX_EQ_NODE_COUNT; i++)
            {
                Node curNode = curMode.listNodes[i];
                ResetCustomizeNode(curNode, i);
                // Auditory curves keep 80 Hz in the first node instead of the 31 Hz that
                // ResetCustomizeNode writes.
                if (curMode.Type == EqType.Auditory &&  i == 0)
                {
                    curNode.freq = 80;
                }
            }
        }

        void ResetCustomizeNode(Node node, int index)
        {
            node.freq = freqList[index];
            node.gain = 0f;
            // Reset uses q 1 while a new custom curve starts with MainPageThree.defaultQ, so the
            // two can differ.
            node.q = 1f;
        }
        public float AncValue { get; set; }
        public void ResetAncMode()
        {
            int modeId = 4;
            // Maps AncValue onto mode ids 4..0 in reverse. 1 gives 0, 0 gives 4, and 0.4 gives
            // round(2.4)=2. Math.Round rounds halves to even, so 0.375 gives round(2.5)=2. Values
            // outside 0..1 give ids outside 0..4.
            modeId = (int)System.Math.Round(modeId * (1 - AncValue));
            CurEnvMode = (EnvMode)modeId;
        }
        public float AmpValue { get; set; }

        public int CurEqIndex { get; set; }//当前自己啊曲线的下标
        public EqMode CurEqMode { get { return EqModeList[CurEqIndex]; } }
        /// <summary>
        /// 当前环境模式
        /// </summary>
        public EnvMode CurEnvMode { get; set; }

        /// <summary>
        /// 设置参数
        /// </summary>
        public SettingsData Settings { get; set; }

        /// <summary>
        /// 固件版本号
        /// </summary>
        public FirmwareVersionData FirmwareVersion { get; set; }
    }

    public class Node
    {
        public int id;
        public int freq;
        public float gain;
        public float q;

        public Node(int id, int freq, float gain, float q)
        {
            this.id = id;
            this.freq = freq;
            this.gain = gain;
            this.q = q;
        }

        public Node(int id)
        {
            this.id = id;
            this.freq = 0;
            this.gain = 0f;
            this.q = 1f;
        }

    }

}
