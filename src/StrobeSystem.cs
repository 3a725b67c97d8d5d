/*
 * Builds the strobe layout for one StrobesController. Each part is a column range in a 64-column
 * animation strip. Parts are grouped so that a group shares one animation texture and three
 * colours. Each bus state gets a list of part texture replacements. The constructor registers
 * every part before building the state table, because replacers look parts up in parts, and groups
 * are created on first use of their id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StrobeSystem {
    public StrobesController controller;
    /// <summary>
    /// Filled by RegisterAnimationPart with one Group per distinct GroupId, in first-registration
    /// order.
    /// </summary>
    public List<Group> groups = new List<Group>();
    public List<Part> parts = new List<Part>();
    /// <summary>
    /// Indexed by (int)BusState, with one entry for every BusState value.
    /// </summary>
    public StateAnimation[] stateAnimations;

    public StrobeSystem(StrobesController _controller) {
        controller = _controller;
        //--- Register strobe for animator
        // group, part, pos, width
        RegisterAnimationPart(GroupId.FrontMain, PartId.FrontMain, 0, 8);
        // Positions run without gaps: FrontMain covers 0-7, so this part starts at 0+8 = 8, and
        // Beacons at 56 with width 8 ends at column 63, giving 64 columns in all.
        RegisterAnimationPart(GroupId.FrontLeftRight1, PartId.FrontLeft1, 0+8, 1);
        RegisterAnimationPart(GroupId.FrontLeftRight2, PartId.FrontLeft2, 9, 1);
        // Left and right parts share a GroupId, so they use one animation and one set of colours;
        // the group was made for the left part and is reused here.
        RegisterAnimationPart(GroupId.FrontLeftRight1, PartId.FrontRight1, 10, 1);
        RegisterAnimationPart(GroupId.FrontLeftRight2, PartId.FrontRight2, 11, 1);
        RegisterAnimationPart(GroupId.FrontCenter1, PartId.FrontCenter1, 12, 1);
        RegisterAnimationPart(GroupId.FrontCenter2, PartId.FrontCenter2, 13, 1);
        RegisterAnimationPart(GroupId.RearMain, PartId.RearMain, 14, 24);
        RegisterAnimationPart(GroupId.RearCenter1, PartId.RearCenter1, 38, 1);
        RegisterAnimationPart(GroupId.RearCenter2, PartId.RearCenter2, 39, 1);
        RegisterAnimationPart(GroupId.RearLeftRight1, PartId.RearLeft1, 40, 1);
        RegisterAnimationPart(GroupId.RearLeftRight2, PartId.RearLeft2, 41, 1);
        RegisterAnimationPart(GroupId.RearLeftRight1, PartId.RearRight1, 42, 1);
        RegisterAnimationPart(GroupId.RearLeftRight2, PartId.RearRight2, 43, 1);
        RegisterAnimationPart(GroupId.LeftRightTrail, PartId.LeftTrail, 44, 4);
        RegisterAnimationPart(GroupId.LeftRightCenter1, PartId.LeftCenter1, 48, 1);
        RegisterAnimationPart(GroupId.LeftRightCenter2, PartId.LeftCenter2, 49, 1);
        RegisterAnimationPart(GroupId.LeftRightTrail, PartId.RightTrail, 50, 4);
        RegisterAnimationPart(GroupId.LeftRightCenter1, PartId.RightCenter1, 54, 1);
        RegisterAnimationPart(GroupId.LeftRightCenter2, PartId.RightCenter2, 55, 1);
        RegisterAnimationPart(GroupId.Beacons, PartId.Beacons, 56, 8);
        //--- Setup animator bus states
        StrobesAnimationData.BusState[] states = StrobesAnimationData.BusState.GetValues(typeof(StrobesAnimationData.BusState)) as StrobesAnimationData.BusState[];
        // Each slot is the enum's integer value, which works because BusState values run from 0
        // with no gaps; a state with no BusStateSetup still gets an empty StateAnimation.
        stateAnimations = new StateAnimation[states.Length];
        for(int i=0; i<states.Length; i++) {
            StrobesAnimationData.BusState state = states[i];
            StateAnimation sa = new StateAnimation();
            stateAnimations[(int)state] = sa;
            StrobesAnimationData.BusStateSetup bss = StrobesAnimationData.I.busStateSetup.FirstOrDefault(ss => ss.state == state);
            if(bss != null) {
                foreach(StrobesAnimationData.BusStateSetup.ReplacePartAnimation rpa in bss.replacePartAnimation) {
                    StateAnimationReplacer sar = new StateAnimationReplacer();
                    // Looks up a part registered above; when no part has rpa.partId, part stays
                    // null.
                    sar.part = parts.FirstOrDefault(sp => sp.id == rpa.partId);
                    sar.replaceTexture = rpa.texture;
                    sa.replacers.Add(sar);
                }
            }
        }
    }

    /// <summary>
    /// Finds or creates the group for groupId, then appends a new Part with pos and width to both
    /// the flat parts list and that group. A new group gets its default texture only when that
    /// texture's width equals this part's width. It takes its colours from the first colour preset,
    /// or opaque white when there are no presets.
    /// </summary>
    void RegisterAnimationPart(GroupId groupId, PartId partId, int pos, int width) {
        Group grp = groups.FirstOrDefault(sg => sg.id == groupId);
        if(grp == null) {
            grp = new Group();
            grp.controller = controller;
            grp.id = groupId;
            StrobesAnimationData.DefaultAnimation defaultAnim = StrobesAnimationData.I.defaultAnimations.FirstOrDefault(da => da.groupId == groupId);
            // The width check uses the first part registered for the group: FrontMain needs an
            // 8-pixel-wide default texture, RearMain 24, each single-column group 1.
            if(defaultAnim != null && defaultAnim.animationTexture != null && defaultAnim.animationTexture.width == width) grp.animation = defaultAnim.animationTexture;
            else Debug.LogError("Default strobe animation for ["+groupId.ToString()+"] filled incorrect in Resources/StrobesAnimationData");
            if(StrobesAnimationData.I.colorPresets.Length > 0) {
                StrobesAnimationData.ColorPreset cp = StrobesAnimationData.I.colorPresets[0];
                grp.color1 = cp.color1;
                grp.color2 = cp.color2;
                grp.color3 = cp.color3;
            } else {
                grp.color1 = new Color(1,1,1,1);
                grp.color2 = new Color(1,1,1,1);
                grp.color3 = new Color(1,1,1,1);
            }
            groups.Add(grp);
        }
        Part prt = new Part();
        prt.id = partId;
        prt.pos = pos;
        prt.width = width;
        parts.Add(prt);
        prt.parent = grp;
        grp.parts.Add(prt);
    }

    /// <summary>
    /// Indexes the table by the enum's integer value, so its order must follow GroupId: RearMain is
    /// index 5 and gives 24, LeftRightTrail index 10 gives 4, and the last entry, 8, belongs to
    /// Beacons. Each value equals the width that RegisterAnimationPart is given for that group.
    /// </summary>
    public static int GetGropTextureSize(GroupId id) {
        //        FrontMain, FrontLeftRight1, FrontLeftRight2, FrontCenter1, FrontCenter2, 
        //        RearMain, RearCenter1, RearCenter2, RearLeftRight1, RearLeftRight2, 
        //        LeftRightTrail, LeftRightCenter1, LeftRightCenter2, 
        int[] sizes = new int[] { 8, 1,1,1,1, 24,1,1,1,1, 4,1,1, 8 };
        return sizes[(int)id];
    }

    /// <summary>
    /// Settings shared by one or more parts: animation texture, three colours and the list of parts
    /// that use them.
    /// </summary>
    public class Group {
        public StrobesController controller;
        public GroupId id;
        public Color color1;
        public Color color2;
        public Color color3;
        public Texture2D animation;
        public List<Part> parts = new List<Part>();
        /// <summary>
        /// Reports which RGB channels the texture uses: a channel counts when any pixel is above
        /// 0.01 in it. For pixels (0,0.5,0) and (0.005,0,0) the callback gets (false,true,false);
        /// with no texture it gets all false. The callback runs before the method returns.
        /// </summary>
        public void SupportColors(System.Action<bool,bool,bool> callback) {
            if(animation == null) { callback(false, false, false); return; }
            bool r = false, g = false, b = false;
            Color[] pixels = animation.GetPixels();
            foreach(Color p in pixels) {
                if(p.r > 0.01f) r = true;
                if(p.g > 0.01f) g = true;
                if(p.b > 0.01f) b = true;
            }
            callback(r, g, b);
        }
    }

    /// <summary>
    /// One part's column range: it starts at pos and spans width columns; parent is its group.
    /// </summary>
    public class Part {
        public Group parent;
        public PartId id;
        public int pos;
        public int width;
    }

    public class StateAnimation {
        public Texture2D animationTexture;
        public List<StateAnimationReplacer> replacers = new List<StateAnimationReplacer>();
    }

    /// <summary>
    /// Pairs a part with the texture it takes in one bus state; part is null when no registered
    /// part matched the configured id.
    /// </summary>
    public class StateAnimationReplacer {
        public Part part;
        public Texture2D replaceTexture;
    }

    /// <summary>
    /// Order must match the sizes table in GetGropTextureSize, which is indexed by this enum's
    /// integer value.
    /// </summary>
    public enum GroupId {
        FrontMain, FrontLeftRight1, FrontLeftRight2, FrontCenter1, FrontCenter2, 
        RearMain, RearCenter1, RearCenter2, RearLeftRight1, RearLeftRight2, 
        LeftRightTrail, LeftRightCenter1, LeftRightCenter2, Beacons
    }

    public enum PartId {
        FrontMain, FrontLeft1, FrontLeft2, FrontRight1, FrontRight2, FrontCenter1, FrontCenter2, 
        RearMain, RearCenter1, RearCenter2, RearLeft1, RearLeft2, RearRight1, RearRight2, 
        LeftTrail, LeftCenter1, LeftCenter2, RightTrail, RightCenter1, RightCenter2, 
        Beacons
    }
}
