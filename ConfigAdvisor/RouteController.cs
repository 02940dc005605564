using System;
using System.Collections.Generic;
using Garlevik;
using Gtk;
using System.Timers;

namespace ConfigAdvisor
{
    /// <summary>
    /// Reads the system route table and finds routes whose gateway is a radio's local IP. A radio
    /// counts as routed only when three distinct routes point to it.
    /// </summary>
    public class RouteController
    {
        // The IP when Gateway has no value
        private const string IP_ZERO = "0.0.0.0";
        private const int CACHE_TIME = 5;
        // Timer control variable
        private Timer _timer;

        // Cache to route print result
        private List<string> _routeCache = new List<string>();

        /// <summary>
        /// Constructor for route ctrl
        /// </summary>
        public RouteController()
        {
            // The interval is CACHE_TIME * 1000 = 5000 ms. Elapsed fires on a thread pool thread,
            // which is why the cache is locked.
            _timer = new Timer(CACHE_TIME * 1000);
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            _timer.Enabled = true;
        }

        /// <summary>
        /// Clean elapsed handler
        /// </summary>
        /// <param name="sender">Event subject</param>
        /// <param name="e">Arguments</param>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Locks the same object as RoutePrint so a clear cannot interleave with a refill.
            lock (_routeCache)
            {
                _routeCache.Clear();
            }
        }

        /// <summary>
        /// Add route to the system
        /// </summary>
        /// <param name="listRoute"></param>
        /// <param name="curRoute"></param>
        /// <param name="persistent"></param>
        /// <returns>
        /// Return 0 if routes were added successfully
        /// </returns>
        public int AddRouteToSystem(List<Route> listRoute, List<Route> curRoute, bool persistent)
        {
            // If curRoute is null, than we have to delete routes from listRoute, otherwise
            // we delete routes from curRoute
            List<Route> toDelete = curRoute;
            // With no current routes, the new routes themselves are deleted first, so adding them
            // again does not collide with identical entries. Both lists need at least three items.
            if (curRoute == null)
            {
                toDelete = listRoute;
            }
            // The result of the add route process
            int result = 0;
            // Delete the first old route
            Util.DeleteRoute(toDelete[0].ip1, toDelete[0].mask, persistent);
            // Add the first new route
            result = Util.AddRoute(listRoute[0].ip1, listRoute[0].mask, listRoute[0].ip2, persistent);
            // If everything goes right
            if (result == 0)
            {
                // Delete the second old route
                Util.DeleteRoute(toDelete[1].ip1, toDelete[1].mask, persistent);
                // Add the second new route
                result = Util.AddRoute(listRoute[1].ip1, listRoute[1].mask, listRoute[1].ip2, persistent);
                // If everything goes right
                if (result == 0)
                {
                    // Delete the thrid old route
                    Util.DeleteRoute(toDelete[2].ip1, toDelete[2].mask, persistent);
                    // Add the third new route
                    result = Util.AddRoute(listRoute[2].ip1, listRoute[2].mask, listRoute[2].ip2, persistent);
                }
            }
            // 0 only when all three adds returned 0. Otherwise this is the first failing add's
            // result, and later pairs are not touched. Delete results are ignored.
            return result;
        }

        /// <summary>
        /// Verify if there are routes configured to the computer
        /// </summary>
        /// <param name="s">List store containing the radios</param>
        /// <returns>True if there are routes</returns>
        public bool IsThereAnyRouteForRadios(ListStore s, int storePosition)
        {
            bool theresRoute = false;
            RadioInfo r;

            // Call local method
            List<RadioInfo> radios = LocalRadiosWithRoutes(s, storePosition);
            // Update all radios
            for (int c = 0; c < radios.Count; c++)
            {
                r = radios[c];
                // Only sets RouteAdded to true. Radios without routes keep whatever value they
                // had.
                r.RouteAdded = theresRoute = true;
            }
            return theresRoute;
        }

        /// <summary>
        /// Method to check, in all radios give, which have routes applied to the computer
        /// </summary>
        /// <param name="s">List store containing the radios</param>
        /// <returns>All radios with routes</returns>
        public List<RadioInfo> LocalRadiosWithRoutes(ListStore s, int storePosition)
        {
            List<RadioInfo> ret = new List<RadioInfo>();
            // The radio
            RadioInfo r;
            // Tree iterator
            TreeIter iter;
            // Start with the first line, if there is one
            if (!s.GetIterFirst(out iter))
            {
                return ret;
            }
            do
            {
                // Current radio
                r = (RadioInfo)s.GetValue(iter, storePosition);
                // Rows with no radio value are skipped.
                if (r != null)
                {
                    // Check for routes
                    if (RouteAddedForRadio(r))
                    {
                        ret.Add(r);
                    }
                }
            } while (s.IterNext(ref iter));
            return ret;
        }

        /// <summary>
        /// Check for route applied to a radio
        /// </summary>
        /// <param name="r">Radio</param>
        /// <returns>
        /// True if the route was applied
        /// </returns> 
        public bool RouteAddedForRadio(RadioInfo r)
        {
            bool result = false;
            // Radio
            string ipRadio = string.Empty;
            // Route print to control if exists any
            string[] routes = this.RoutePrint();

            // If have a network id and the id is not n0, try to find the routes
            if (r.ID != 0 && r.LocalIPAddress != null)
            {
                ipRadio = r.LocalIPAddress.ToString();

                result = ParseRoute(ipRadio, routes);
            }
            return result;
        }

        /// <summary>
        /// Auxiliar method to parse route
        /// </summary>
        /// <param name="gateway">Target gateway</param>
        /// <param name="routes">Route print</param>
        /// <returns>
        /// True if the number of routes configured is equal to three
        /// </returns>
        private bool ParseRoute(string gateway, string[] routes)
        {
            List<Route> list = GetRoutes(gateway, routes);
            // Check if there are the amount of routes configured
            bool result = (list.Count == 3);

            return result;  
        }

        /// <summary>
        /// Call the route print from the system
        /// </summary>
        /// <param name="r"></param>
        /// <returns>List of routes given to giver radio</returns>
        public List<Route> GetRoutes(RadioInfo r)
        {
            // The returned list
            List<Route> ret = new List<Route>();
            // Radio
            string gateway = string.Empty;
            // Route print to control if exists any
            string[] routes = this.RoutePrint();

            // A radio without a local IP gets an empty list.
            if (r.LocalIPAddress != null)
            {
                gateway = r.LocalIPAddress.ToString();

                ret = GetRoutes(gateway, routes);
            }
            return ret;
        }

        /// <summary>
        /// Parse the routes and find for routes in which the Gateway is equal to giver ip
        /// </summary>
        /// <param name="gateway">Gateway IP</param>
        /// <param name="routes">Route print</param>
        /// <returns></returns>
        public List<Route> GetRoutes(string gateway, string[] routes)
        {
            // The route print is held as whitespace-separated tokens. A token equal to the gateway
            // is taken as the gateway column, and the two tokens before it as destination and
            // mask. For example, "dest mask gw" gives ip1 = dest, mask = mask, ip2 = gw.
            List<Route> ret = new List<Route>();
            // Route
            Route route;
            // Control to avoid duplicity
            bool inc;
            // Control loop
            int i = 0;
            // Stops after three routes, kept in the order they appear in the route print.
            while(ret.Count < 3 && i < routes.Length)
            {
                // If the line is exactly the same is the same as the gateway
                if(gateway.Equals(routes[i]))
                {
                    // Check if we have previous data and if the data is valid
                    if (i >= 2 && Util.ValidIP(routes[i - 1]) && Util.ValidIP(routes[i - 2])
                        && !routes[i - 1].Equals(IP_ZERO) && !routes[i - 2].Equals(IP_ZERO))
                    {
                        // Flag to not increment
                        inc = false;
                        // Control loop
                        for (int j = 0; j < ret.Count; j++)
                        {
                            // If we already have route add to our list of routes 
                            if (ret[j].ip1.Equals(routes[i - 2]) && ret[j].mask.Equals(routes[i - 1]))
                            {
                                // True because we will not incremet the list
                                inc = true;
                                break;
                            }
                        }
                        // If we can add the route
                        if (!inc)
                        {
                            route = new Route();
                            route.ip1 = routes[i - 2];
                            route.mask = routes[i - 1];
                            route.ip2 = routes[i];
                            ret.Add(route);
                        }
                    }
                }
                i++;
            }
            return ret;
        }

        /// <summary>
        /// Call route print and return the result in a string array
        /// </summary>
        /// <returns></returns>
        private String[] RoutePrint()
        {    
            // The route command runs only when the cache is empty. The timer clears it every five
            // seconds, so results are at most that old. If the command yields no tokens, it runs
            // again on every call.
            lock (this._routeCache)
            {
                // Verify if we already performed a route print in the last 5 seconds
                if (this._routeCache.Count == 0)
                {
                    // To split the result
                    string[] separator = new string[] { " " };
                    // Result of route print cmd
                    string result = Util.RoutePrint();
                    // Try to split the result
                    // Add to cache
                    this._routeCache.AddRange(result.Split(separator, StringSplitOptions.RemoveEmptyEntries));
                }
                // ToArray hands back a copy, so a later Clear from the timer does not alter arrays
                // callers already hold.
                return this._routeCache.ToArray();
            }
        }

        /// <summary>
        /// Calculate the network part for radios
        /// </summary>
        /// <param name="r"></param>
        /// <returns>-1 if no route was found, otherwise the mask as a number</returns>
        public int GetMaskForRadio(RadioInfo r)
        {
            // -1 when no valid route for the radio is found. Otherwise the mask of the first valid
            // match, converted by Util.IPInNumber.
            int netMask = -1;
            // IP for radio
            string ip = string.Empty;
            // Control integer
            int i = 0;
            // Route to print
            string[] routes = this.RoutePrint();
            // Loop to control route print size
            for (int c = 0; i < 3 && c < routes.Length; c++)
            {
                // Get radio ip address
                ip = (r.LocalIPAddress != null) ? r.LocalIPAddress.ToString() : string.Empty;
                // Check ip address of the radio and gateway for route print
                if (ip.Equals(routes[c]))
                {
                    // Check if we have the required information
                    if (c >= 2 && Util.ValidIP(routes[c - 1])
                        && Util.ValidIP(routes[c - 2])
                        && !routes[c - 1].Equals(IP_ZERO) && !routes[c - 2].Equals(IP_ZERO))
                    {
                        // Convert the network mask to a number
                        netMask = Util.IPInNumber(routes[c - 1]);
                        break;
                    }
                }
            }
            return netMask;
        }

        /// <summary>
        /// Update routes to match the network ID
        /// </summary>
        /// <param name="ri">Radio to have its route updated</param>
        public int UpdateRoutes(RadioInfo ri, int netID, int grpNetID)
        {
            List<Route> currentRoutes = GetRoutes(ri);
            List<Route> newRoutes = new List<Route>();

            Route r;

            r = new Route();
            string temp = currentRoutes[0].ip1;
            int pos = temp.IndexOf(".");
            temp = temp.Substring(pos, temp.Length - pos);
            r.ip1 = netID + temp;
            r.mask = currentRoutes[0].mask;
            r.ip2 = currentRoutes[0].ip2;
            newRoutes.Add(r);

            r = new Route();
            temp = currentRoutes[1].ip1;
            pos = temp.IndexOf(".");
            temp = temp.Substring(pos, temp.Length - pos);
            r.ip1 = (netID + 1) + temp;
            r.mask = currentRoutes[1].mask;
            r.ip2 = currentRoutes[1].ip2;
            newRoutes.Add(r);

            r = new Route();
            temp = currentRoutes[2].ip1;
            pos = temp.IndexOf(".");
            temp = temp.Substring(pos, temp.Length - pos);
            r.ip1 = grpNetID + temp;
            r.mask = currentRoutes[2].mask;
            r.ip2 = currentRoutes[2].ip2;
            newRoutes.Add(r);

            // Changes are not persistent. The current routes are passed so each old route is
            // deleted before its replacement is added.
            int result = AddRouteToSystem(newRoutes, currentRoutes, false);

            return result;
        }
    }
}
