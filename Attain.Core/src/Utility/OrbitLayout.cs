/*
 * Turns a list of chip ids and parent links into sphere coordinates for display. Compute removes
 * repeated ids, builds a breadth-first tree from the links, cuts it to maxCount in that
 * breadth-first order and rebuilds it. Place then gives each chip a polar distance by generation
 * and a bearing inside its parent's wedge, and ToPosition and FromVector convert these to
 * longitude and latitude. In Spread mode the placed positions become unit vectors, are relaxed by
 * pairwise repulsion and link attraction, and are converted back. The layout's pole is the vector
 * (0,0,1), which comes out as longitude 0, latitude 0.
 */
namespace Attain.Core.Utility;

using Attain.Contract.Enums;

/// <summary>
/// A position on the sphere. Longitude in degrees (-180..180); latitude clamped to +-89 so the poles
/// never collapse to a point.
/// </summary>
internal readonly record struct OrbitPosition(double Longitude, double Latitude);

/// <summary>
/// Positions plus which chip (if any) is the single root - the one the layout is anchored on at the pole.
/// Truncated is set when the maxCount cap dropped part of the graph.
/// </summary>
internal sealed record OrbitLayoutResult(
    IReadOnlyDictionary<int, OrbitPosition> Positions,
    int? RootId,
    bool Truncated);

/// <summary>
/// Lays a projection's chips onto spherical coordinates around the north pole, breadth-first: the source
/// chip(s) at or around the pole, each next generation one ring further out inside its parent's bearing
/// wedge.
///
/// A <see cref="OrbitPlacement.Spread"/> layout additionally relaxes the tree's own geometry under a
/// repulsion model - see <see cref="Spread"/>.
/// </summary>
internal static class OrbitLayout
{
    /// <summary>
    /// Largest polar distance between two adjacent generations. Smaller when the tree is deep enough that
    /// this step would carry the last generation past <see cref="MaxPolarDegrees"/>.
    /// </summary>
    public const double MaxStepDegrees = 60.0;

    /// <summary>
    /// Largest total polar extent any layout is allowed to reach, measured from the pole - 80% of the way
    /// to the opposite pole.
    /// </summary>
    public const double MaxPolarDegrees = 144.0;

    /// <summary>
    /// Kept inside the sphere so a point at the pole still has a usable longitude.
    /// </summary>
    public const double MaxLatitudeDegrees = 89.0;

    /// <summary>
    /// Target great-circle spacing between two chips in a spread layout, as a fraction of the spacing the
    /// chips would have if spread perfectly evenly over the polar cap.
    /// </summary>
    private const double SpreadSpacing = 0.65;

    /// <summary>
    /// Work budget of a spread layout, divided by the squared chip count to get the number of rounds.
    /// </summary>
    private const long SpreadBudget = 30_000_000;

    /// <summary>Lower bound on rounds.</summary>
    private const int MinSpreadRounds = 40;

    /// <summary>Upper bound on rounds.</summary>
    private const int MaxSpreadRounds = 300;

    /// <param name="ids">Every chip id carried by <paramref name="links"/> or isolated.</param>
    /// <param name="links">Links between chips; the second id of each is the parent of the first.</param>
    /// <param name="maxCount"><paramref name="ids"/>'s length is trimmed to this, breadth-first.</param>
    public static OrbitLayoutResult Compute(
        IReadOnlyList<int> ids,
        IEnumerable<(int FirstId, int SecondId)> links,
        int maxCount = int.MaxValue,
        OrbitPlacement placement = OrbitPlacement.SourceFirst)
    {
        // Distinct keeps the first occurrence of each id, so the incoming order still sets ranks
        // and sibling order. The links are materialised once because each BuildTree call reads
        // them and Spread reads them again.
        var orderedIds = ids.Distinct().ToList();
        var linkList = links.ToList();
        var tree = BuildTree(orderedIds, linkList);

        // Order holds every chip once, isolated ones included, so its length is the chip count. A
        // prefix of breadth-first order always contains each kept chip's tree parent, because a
        // parent is dequeued before its children. The rebuild recomputes roots and depths from the
        // links among kept chips only. A maxCount of 0 or less keeps nothing and yields empty
        // positions.
        var truncated = tree.Order.Count > maxCount;
        if (truncated)
        {
            var keep = tree.Order.Take(maxCount).ToHashSet();
            tree = BuildTree(orderedIds.Where(keep.Contains).ToList(), linkList);
        }

        // Place always reports Truncated as false; the flag computed above is the one returned.
        var levels = Place(tree);
        if (placement == OrbitPlacement.Spread)
        {
            // Spread is given the full link list and drops the links whose ends were cut.
            levels = Spread(tree, linkList, levels);
        }

        return new OrbitLayoutResult(levels.Positions, levels.RootId, truncated);
    }

    /// <summary>
    /// Breadth-first traversal of the link graph. Roots are every chip that has no parent, plus one chip
    /// for each cycle that cannot be reached from those.
    /// </summary>
    private static Tree BuildTree(List<int> ids, List<(int FirstId, int SecondId)> links)
    {
        // Rank is each id's position in the input list. It sorts children and, through the scan
        // order below, decides which chip enters a cycle.
        var rank = new Dictionary<int, int>();
        for (var index = 0; index < ids.Count; index++)
        {
            rank[ids[index]] = index;
        }

        var hasParent = new HashSet<int>();
        var linkedChildren = ids.ToDictionary(id => id, _ => new List<int>());
        var seenLinks = new HashSet<(int, int)>();
        foreach (var (firstId, secondId) in links)
        {
            // Self-links and links naming an id outside the list are dropped. The second id is the
            // parent, so the first is recorded as its child and marked as having a parent. A
            // repeated pair is added only once, so a child never appears twice under the same
            // parent.
            if (firstId == secondId || !linkedChildren.ContainsKey(firstId) || !linkedChildren.ContainsKey(secondId))
            {
                continue;
            }
            if (!seenLinks.Add((firstId, secondId)))
            {
                continue;
            }

            linkedChildren[secondId].Add(firstId);
            hasParent.Add(firstId);
        }

        // Deterministic sweep order: children in the order the ids came in.
        foreach (var childList in linkedChildren.Values)
        {
            childList.Sort((a, b) => rank[a].CompareTo(rank[b]));
        }

        // A chip with no usable links is its own root. If every chip has a parent this list is
        // empty, and only the loop after the first Visit finds roots.
        var roots = ids.Where(id => !hasParent.Contains(id)).ToList();
        var children = ids.ToDictionary(id => id, _ => new List<int>());
        var depths = new Dictionary<int, int>();
        var order = new List<int>();

        // Multi-source breadth-first search in which all start ids share depth 0 and one queue. A
        // chip is claimed by the first dequeued chip that links to it, so it gets exactly one tree
        // parent at its shortest distance from any start. Links to chips that already have a depth
        // do not become tree edges.
        void Visit(IEnumerable<int> startIds)
        {
            var queue = new Queue<int>();
            foreach (var id in startIds)
            {
                depths[id] = 0;
                queue.Enqueue(id);
            }

            while (queue.Count > 0)
            {
                var id = queue.Dequeue();
                order.Add(id);
                foreach (var child in linkedChildren[id])
                {
                    if (!depths.ContainsKey(child))
                    {
                        depths[child] = depths[id] + 1;
                        children[id].Add(child);
                        queue.Enqueue(child);
                    }
                }
            }
        }

        Visit(roots);
        // Scanning in input order means the first unreached chip is the lowest-ranked one left.
        // Example: ids 1,2,3 with links (1,2),(2,3),(3,1) all have parents, so 1 becomes a root at
        // depth 0, 3 (its child via (3,1)) gets depth 1 and 2 gets depth 2.
        foreach (var id in ids)
        {
            // A cycle with no entry point of its own: pick its lowest-ranked member and walk it.
            if (!depths.ContainsKey(id))
            {
                roots.Add(id);
                Visit([id]);
            }
        }

        return new Tree(roots, children, depths, order);
    }

    private static OrbitLayoutResult Place(Tree tree)
    {
        var positions = new Dictionary<int, OrbitPosition>();
        // An empty tree has no root. This return has to come first, because Max below throws on an
        // empty Depths.
        if (tree.Order.Count == 0)
        {
            return new OrbitLayoutResult(positions, null, false);
        }

        // A single root sits at distance 0, the pole. With several roots every generation shifts
        // out one ring, so the roots share the first ring instead of piling onto the pole.
        var standaloneRoot = tree.Roots.Count == 1;
        var numRings = standaloneRoot ? 0 : 1;
        var maxDepth = tree.Depths.Values.Max() + numRings;
        // The step is 144 divided by the outermost ring, capped at 60. Example: one root with
        // depth 3 gives 48 degrees per ring, putting the last generation at 144, while depth 1
        // gives 60. Three isolated roots give maxDepth 1 and sit 60 degrees out. A lone chip gives
        // 0 and sits at the pole.
        var degreesPerRing = maxDepth == 0 ? 0 : Math.Min(MaxStepDegrees, MaxPolarDegrees / maxDepth);

        // Leaf count per node, so siblings claim bearing by how much they branch out rather than
        // equal splits - a child with twice the chips gets a wedge twice as wide.
        var leaves = new Dictionary<int, int>();
        // Walking breadth-first order backwards reaches every child before its parent, so each
        // kid's count exists when the parent sums them. A leaf counts 1, so every count is at
        // least 1 and SplitSpan never divides by zero.
        for (var index = tree.Order.Count - 1; index >= 0; index--)
        {
            var id = tree.Order[index];
            var kids = tree.Children[id];
            leaves[id] = kids.Count == 0 ? 1 : kids.Sum(kid => leaves[kid]);
        }

        var spans = new Dictionary<int, (double Start, double End)>();
        void SplitSpan(IReadOnlyList<int> kids, double start, double end)
        {
            var total = kids.Sum(kid => leaves[kid]);
            var cursor = start;
            foreach (var kid in kids)
            {
                // Example: two kids with 1 and 3 leaves splitting 0 to 360 get wedges 0 to 90 and
                // 90 to 360, and are placed at bearings 45 and 225.
                var share = (end - start) * leaves[kid] / total;
                spans[kid] = (cursor, cursor + share);
                cursor += share;
            }
        }

        if (standaloneRoot)
        {
            // The lone root's span is the full circle. Its own bearing of 180 has no effect at
            // distance 0, but its children split the whole 360.
            spans[tree.Roots[0]] = (0, 360);
        }
        else
        {
            SplitSpan(tree.Roots, 0, 360);
        }

        // Each chip's span is set before the loop reaches it, because roots are split beforehand
        // and a parent precedes its children in Order.
        foreach (var id in tree.Order)
        {
            var (start, end) = spans[id];
            // Distance is the ring number times the ring step, and the bearing is the middle of
            // the chip's wedge.
            positions[id] = ToPosition((tree.Depths[id] + numRings) * degreesPerRing, (start + end) / 2);
            if (tree.Children[id].Count > 0)
            {
                SplitSpan(tree.Children[id], start, end);
            }
        }

        // RootId is set only when there is a single root, and Spread uses it as its anchor.
        return new OrbitLayoutResult(positions, standaloneRoot ? tree.Roots[0] : null, false);
    }

    /// <param name="distanceDegrees">Angular distance on the sphere from the north pole.</param>
    /// <param name="bearingDegrees">Compass bearing around the pole; 0 is up (north), 90 is right (east).</param>
    internal static OrbitPosition ToPosition(double distanceDegrees, double bearingDegrees)
    {
        // Builds the unit vector at that distance and bearing from (0,0,1). x grows toward bearing
        // 90 and y toward bearing 0, so bearing 0 comes out as positive latitude and bearing 90 as
        // positive longitude. Example: distance 90 at bearing 90 gives (1,0,0), which is longitude
        // 90, latitude 0.
        var radial = distanceDegrees * Math.PI / 180;
        var bearing = bearingDegrees * Math.PI / 180;
        return FromVector(Math.Sin(radial) * Math.Sin(bearing), Math.Sin(radial) * Math.Cos(bearing), Math.Cos(radial));
    }

    private static OrbitPosition FromVector(double x, double y, double z)
    {
        // Latitude is the angle above the x–z plane and longitude the angle around y measured from
        // z, so (0,0,1) maps to (0,0). Clamping y keeps Asin defined when rounding pushes it just
        // past 1. Results are rounded to three decimals, and adding 0 turns a negative zero into
        // positive zero. Latitudes beyond 89 are clamped, which shifts those points.
        var latitude = Math.Asin(Math.Clamp(y, -1, 1)) * 180 / Math.PI;
        return new OrbitPosition(
            Math.Round(Math.Atan2(x, z) * 180 / Math.PI, 3) + 0,
            Math.Round(Math.Clamp(latitude, -MaxLatitudeDegrees, MaxLatitudeDegrees), 3) + 0);
    }

    /// <summary>
    /// The <see cref="OrbitPlacement.Spread"/> relaxation: repulsion between every pair of chips plus
    /// attraction along each link, iterated for a fixed number of rounds with a shrinking step.
    ///
    /// Starts from <paramref name="tree"/>'s actual geometry (<paramref name="levels"/>) rather than
    /// random points, so the result still reads as the same diagram, with more room.
    ///
    /// Big graphs get fewer rounds than small ones - see <see cref="SpreadBudget"/>.
    /// </summary>
    private static OrbitLayoutResult Spread(
        Tree tree,
        List<(int FirstId, int SecondId)> links,
        OrbitLayoutResult levels)
    {
        var order = tree.Order;
        var count = order.Count;
        // With fewer than three chips the tree layout is returned unchanged.
        if (count < 3)
        {
            return levels;
        }

        // Cached as plain unit vectors up front: the inner loops below would otherwise pay a trig call
        // per pair to reproject them every iteration.
        var index = new Dictionary<int, int>(count);
        // Slot numbers follow breadth-first order, so the arrays, the link pairs and the
        // busiest-node tie-break all share that order.
        for (var i = 0; i < count; i++)
        {
            index[order[i]] = i;
        }

        var x = new double[count];
        var y = new double[count];
        var z = new double[count];
        // Converts longitude and latitude back to a unit vector, reversing FromVector. Because the
        // stored values were rounded and clamped, the result only approximates the vector Place
        // computed.
        for (var i = 0; i < count; i++)
        {
            var position = levels.Positions[order[i]];
            var latitude = position.Latitude * Math.PI / 180;
            var longitude = position.Longitude * Math.PI / 180;
            x[i] = Math.Cos(latitude) * Math.Sin(longitude);
            y[i] = Math.Sin(latitude);
            z[i] = Math.Cos(latitude) * Math.Cos(longitude);
        }

        // Links become unordered slot pairs. Direction, self-links, links to chips removed by
        // truncation and duplicates (including a link given both ways) are all dropped. Sorting
        // fixes the order in which link forces are added.
        var linkIndices = links
            .Where(link => link.FirstId != link.SecondId && index.ContainsKey(link.FirstId) && index.ContainsKey(link.SecondId))
            .Select(link =>
            {
                var a = index[link.FirstId];
                var b = index[link.SecondId];
                return (Math.Min(a, b), Math.Max(a, b));
            })
            .Distinct()
            .OrderBy(pair => pair.Item1)
            .ThenBy(pair => pair.Item2)
            .ToList();

        // The root stays at the pole rather than drifting, so a spread layout still reads from a stable
        // anchor. If the tree has more than one root, the most-connected node stands in for one and is
        // moved to the pole.
        var root = levels.RootId is int rootId
            ? index[rootId]
            : linkIndices.Count > 0
                ? FindBusiestNode(linkIndices, count)
                : -1;
        // The anchor is pinned to (0,0,1), distance 0, and the update loop below skips it, so it
        // never moves. With several roots and no links there is no anchor.
        if (root >= 0)
        {
            x[root] = 0;
            y[root] = 0;
            z[root] = 1;
        }

        // The repulsion pass costs about count squared per round. Example: 100 chips give 3,000,
        // clamped to 300 rounds; 500 chips give 120; 1,000 chips give 30, raised to 40.
        var rounds = (int)Math.Clamp(SpreadBudget / ((long)count * count), MinSpreadRounds, MaxSpreadRounds);

        // coolingStart is the z of a point 144 degrees from the pole, about -0.809, and coolingEnd
        // is that point's distance from the z axis, about 0.588. Together they describe the cap's
        // boundary circle.
        var coolingStart = Math.Cos(4 * Math.PI / 5); // 144 degrees
        var coolingEnd = Math.Sin(4 * Math.PI / 5);
        // capArea is the area of that cap on the unit sphere, about 11.37. idealSpacing is 0.65
        // times the side of the square each chip would get. Example: 100 chips give about 0.22,
        // measured as straight-line distance on the unit sphere.
        var capArea = 2 * Math.PI * (1 - coolingStart);
        var idealSpacing = SpreadSpacing * Math.Sqrt(capArea / count);

        // Repulsion alone would push the parts of the graph that aren't linked to each other as far apart
        // as the cap allows; the link term below holds linked chips together.
        var forceX = new double[count];
        var forceY = new double[count];
        var forceZ = new double[count];

        for (var round = 0; round < rounds; round++)
        {
            Array.Clear(forceX);
            Array.Clear(forceY);
            Array.Clear(forceZ);

            // Each pair is visited once and pushed equally in opposite directions. The force is
            // delta times k squared over d squared, where k is idealSpacing, so its size is k
            // squared over d: halving a distance doubles the push.
            for (var i = 0; i < count; i++)
            {
                for (var j = i + 1; j < count; j++)
                {
                    var deltaX = x[i] - x[j];
                    var deltaY = y[i] - y[j];
                    var deltaZ = z[i] - z[j];
                    var distanceSquared = deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ;
                    if (distanceSquared < 1e-12)
                    {
                        // Already coincident: no direction to push along, so invent a small distinct one
                        // by index rather than dividing by zero.
                        deltaX = 0.001 * (1 + i % 7);
                        deltaY = 0.001 * (1 + j % 5);
                        deltaZ = 0.001;
                        distanceSquared = deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ;
                    }

                    var scale = (idealSpacing * idealSpacing) / distanceSquared;
                    forceX[i] += deltaX * scale;
                    forceY[i] += deltaY * scale;
                    forceZ[i] += deltaZ * scale;
                    forceX[j] -= deltaX * scale;
                    forceY[j] -= deltaY * scale;
                    forceZ[j] -= deltaZ * scale;
                }
            }

            // A pull along each link that grows with its length relative to idealSpacing.
            foreach (var (a, b) in linkIndices)
            {
                // The pull has size d squared over k. For a linked pair on its own it balances the
                // push k squared over d exactly when d equals idealSpacing.
                var deltaX = x[a] - x[b];
                var deltaY = y[a] - y[b];
                var deltaZ = z[a] - z[b];
                var scale = Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ) / idealSpacing;
                forceX[a] -= deltaX * scale;
                forceY[a] -= deltaY * scale;
                forceZ[a] -= deltaZ * scale;
                forceX[b] += deltaX * scale;
                forceY[b] += deltaY * scale;
                forceZ[b] += deltaZ * scale;
            }

            // The step limit falls linearly from half of idealSpacing in the first round to
            // idealSpacing over twice the round count in the last. All forces were summed from
            // positions at the start of the round, so moving chips in place below does not change
            // this round's forces.
            var step = idealSpacing * 0.5 * (1 - (double)round / rounds);
            for (var i = 0; i < count; i++)
            {
                if (i == root)
                {
                    continue;
                }

                // Tangential only: strip the component along the chip's current position so the step
                // slides it over the sphere's surface rather than letting it push through the surface
                // toward the centre, then renormalise back onto the unit sphere.
                var tangentialDot = forceX[i] * x[i] + forceY[i] * y[i] + forceZ[i] * z[i];
                var tangentX = forceX[i] - x[i] * tangentialDot;
                var tangentY = forceY[i] - y[i] * tangentialDot;
                var tangentZ = forceZ[i] - z[i] * tangentialDot;
                var magnitude = Math.Sqrt(tangentX * tangentX + tangentY * tangentY + tangentZ * tangentZ);
                if (magnitude < 1e-12)
                {
                    continue;
                }

                // A force shorter than the step is applied in full, and a longer one is scaled
                // down to the step's length. Renormalising afterwards puts the chip back on the
                // unit sphere.
                var cappedStep = Math.Min(magnitude, step) / magnitude;
                double newX = x[i] + tangentX * cappedStep;
                double newY = y[i] + tangentY * cappedStep;
                double newZ = z[i] + tangentZ * cappedStep;
                var norm = Math.Sqrt(newX * newX + newY * newY + newZ * newZ);
                newX /= norm;
                newY /= norm;
                newZ /= norm;

                // Keep every node inside the polar cap of MaxPolarDegrees rather than letting repulsion
                // push part of the graph around to the far side. A node with no horizontal component has
                // no direction to be moved back along, so it's left unclamped.
                if (newZ < coolingStart)
                {
                    // Rescaling x and y to coolingEnd and setting z to coolingStart keeps the
                    // chip's bearing. The result is a unit vector on the cap's edge, because those
                    // two values are the sine and cosine of the same angle.
                    var horizontal = Math.Sqrt(newX * newX + newY * newY);
                    if (horizontal > 1e-12)
                    {
                        newX *= coolingEnd / horizontal;
                        newY *= coolingEnd / horizontal;
                        newZ = coolingStart;
                    }
                }

                x[i] = newX;
                y[i] = newY;
                z[i] = newZ;
            }
        }

        var positions = new Dictionary<int, OrbitPosition>(count);
        for (var i = 0; i < count; i++)
        {
            positions[order[i]] = FromVector(x[i], y[i], z[i]);
        }

        // RootId stays as Place reported it, so a busiest node pinned as the anchor is not
        // reported as the root. Compute replaces the Truncated flag.
        return new OrbitLayoutResult(positions, levels.RootId, false);
    }

    private static int FindBusiestNode(List<(int FirstId, int SecondId)> linkIndices, int count)
    {
        var usage = new int[count];
        foreach (var (a, b) in linkIndices)
        {
            usage[a]++;
            usage[b]++;
        }

        // Counts link ends per slot. IndexOf returns the first maximum, so a tie goes to the chip
        // earliest in breadth-first order.
        return Array.IndexOf(usage, usage.Max());
    }

    /// <summary>
    /// Holds the roots in the order they were chosen, each chip's tree children (a subset of its
    /// links, in rank order), each chip's depth from its root, and the breadth-first order, which
    /// contains every chip once.
    /// </summary>
    private sealed record Tree(
        List<int> Roots,
        Dictionary<int, List<int>> Children,
        Dictionary<int, int> Depths,
        List<int> Order);
}
