/*
 * Fills a tpcc_test schema in PostgreSQL with TPC-C style rows, runs a timed random mix of
 * simplified TPC-C transactions against it, and checks whether the chosen host is the local
 * machine. PopulareDateTPC has to run first: it creates items, warehouses, stock, districts,
 * customers, orders, queued new orders and order lines, and sets each district's d_next_o_id to
 * 3001 so that later New Order calls continue after the 3000 preloaded orders. RulareBenchmarkTPC
 * then picks one of five transaction methods on each iteration. All five share one Random and one
 * open connection, and the method turns the counts and timings into a dictionary of formatted
 * strings. Every statement is built by string interpolation, with decimals written in the
 * invariant culture so the decimal point stays a dot.
 */
using Npgsql;

namespace ToolPostgresConf
{
    public partial class FormPrincipala
    {
        /// <summary>
        /// Sends one INSERT per call to ExecuteNonQuery. With numWarehouses = 2 that is 1000 item
        /// inserts, plus, per warehouse, 1 warehouse, 1000 stock, 10 district, 30000 customer,
        /// 30000 order and 9000 new_order inserts, and between 150000 and 420000 order line
        /// inserts. The transaction methods below draw warehouse ids 1 and 2, which this creates
        /// when numWarehouses is 2.
        /// </summary>
        private void PopulareDateTPC(NpgsqlConnection connection, int numWarehouses)
        {
            // One Random supplies every generated value here, so prices, quantities, customers per
            // order and order sizes differ between population runs.
            Random random = new Random();
            // numItems sets the item id range and the number of stock rows per warehouse, and
            // order lines draw item ids from the same 1..numItems range, so each line refers to an
            // item that was inserted.
            int numItems = 1000;

            // pentru TPC-C - tabela Item
            for (int i = 1; i <= numItems; i++)
            {
                // random.Next(100, 10000) yields 100..9999, so dividing by 100 gives prices from
                // 1.00 to 99.99; for example 4275 becomes 42.75.
                decimal itemPrice = random.Next(100, 10000) / 100.0m;
                // The price is written with F2 in the invariant culture, so a locale that uses a
                // comma as decimal separator cannot split the value inside the SQL VALUES list.
                string sqlItem = $@"
                    INSERT INTO tpcc_test.item (i_id, i_im_id, i_name, i_price, i_data)
                    VALUES (
                        {i}, {random.Next(1, 10000)}, 'Item_{i}', {itemPrice.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)}, 'Item data {i}'
                    );
                ";
                ExecuteNonQuery(connection, sqlItem);
            }

            // pentru TPC-C - date despre fiecare depozit
            for (int w = 1; w <= numWarehouses; w++)
            {
                // Generare valoare decimal pentru w_tax si w_ytd
                decimal warehouseTaxValue = random.Next(0, 2000) / 10000.0m; // Taxa intre 0.00 si 0.20
                // Next excludes its upper bound, so the tax runs from 0.0000 to 0.1999 (1234 gives
                // 0.1234) and the YTD is a whole number from 300000 to 499999, written with F2 as,
                // for example, 412345.00.
                decimal warehouseYTDValue = random.Next(300000, 500000); // YTD intre 300,000.00 si 500,000.00

                // The tax uses four decimals so a value such as 0.1234 keeps its precision; the
                // name and address fields are fixed text built from the warehouse number.
                string sqlWarehouse = $@"
                    INSERT INTO tpcc_test.warehouse (w_id, w_name, w_street_1, w_street_2, w_city, w_state, w_zip, w_tax, w_ytd)
                    VALUES (
                        {w}, 'Warehouse{w}', 'Street1_{w}', 'Street2_{w}', 'City{w}', 'ST', '123456789',
                        {warehouseTaxValue.ToString("F4", System.Globalization.CultureInfo.InvariantCulture)}, {warehouseYTDValue.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)}
                    );
                ";
                // The warehouse row goes in before the stock, district and customer rows that
                // carry its w_id.
                ExecuteNonQuery(connection, sqlWarehouse);
                // date in tabela Stock: pentru fiecare articol - care este stocul
                for (int j = 1; j <= numItems; j++)
                {
                    // Each item gets one stock row in this warehouse, identified by s_i_id and
                    // s_w_id, with a starting quantity from 10 to 99 and its YTD, order and remote
                    // counters at zero.
                    string sqlStock = $@"
                        INSERT INTO tpcc_test.stock (s_i_id, s_w_id, s_quantity, s_dist_01, s_dist_02, s_dist_03, s_dist_04, s_dist_05, s_dist_06, s_dist_07, s_dist_08, s_dist_09, s_dist_10, s_ytd, s_order_cnt, s_remote_cnt, s_data)
                        VALUES (
                            {j}, {w}, {random.Next(10, 100)},
                            'dist01', 'dist02', 'dist03', 'dist04', 'dist05',
                            'dist06', 'dist07', 'dist08', 'dist09', 'dist10',
                            0, 0, 0, 'Stock data'
                        );
                    ";
                    ExecuteNonQuery(connection, sqlStock);
                }

                // pentru fiecare district
                for (int d = 1; d <= 10; d++)
                {
                    // Generare valoare decimal pentru d_tax si d_ytd
                    decimal districtTaxValue = random.Next(0, 2000) / 10000.0m;
                    // District tax uses the same 0.0000..0.1999 range as the warehouse, and
                    // district YTD is a whole number from 30000 to 49999.
                    decimal districtYTDValue = random.Next(30000, 50000);

                    // d_next_o_id starts at 3001 because the order loop below inserts orders
                    // 1..3000 for this district. ExecuteNewOrderTransaction reads this value as
                    // its new order id and increments it, and ExecuteStockLevelTransaction uses it
                    // to find the last 20 orders.
                    string sqlDistrict = $@"
                        INSERT INTO tpcc_test.district (d_id, d_w_id, d_name, d_street_1, d_street_2, d_city, d_state, d_zip, d_tax, d_ytd, d_next_o_id)
                        VALUES (
                            {d}, {w}, 'District{d}', 'DStreet1_{d}', 'DStreet2_{d}', 'DCity{d}', 'DS', '987654321',
                            {districtTaxValue.ToString("F4", System.Globalization.CultureInfo.InvariantCulture)}, {districtYTDValue.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)}, 3001
                        );
                    ";
                    ExecuteNonQuery(connection, sqlDistrict);
                    // pentru  fiecare customer
                    for (int c = 1; c <= 3000; c++)
                    {
                        // Customer ids 1..3000 map to last names by their last three digits, so
                        // ids 1, 1001 and 2001 share a last name within a district.
                        string lastName = GenerateLastName(c);
                        decimal customerDiscountValue = random.Next(0, 5000) / 10000.0m; // Convertit la decimal la utilizare (intre 0.00 si 0.50)

                        // Every customer starts with credit GC, a 50000.00 credit limit, a balance
                        // of -10.00, 10.00 paid year to date and one payment, and
                        // ExecutePaymentTransaction changes these values from there. The discount
                        // from Next(0, 5000) / 10000 runs from 0.0000 to 0.4999; for example 2500
                        // gives 0.2500.
                        string sqlCustomer = $@"
                            INSERT INTO tpcc_test.customer (c_id, c_d_id, c_w_id, c_first, c_middle, c_last, c_street_1, c_street_2, c_city, c_state, c_zip, c_phone, c_since, c_credit, c_credit_lim, c_discount, c_balance, c_ytd_payment, c_payment_cnt, c_delivery_cnt, c_data)
                            VALUES (
                                {c}, {d}, {w}, 'First{c}', 'OE', '{lastName}',
                                'CStreet1', 'CStreet2', 'CCity', 'CS', '111111111',
                                '1234567890123456', CURRENT_TIMESTAMP, 'GC', 50000.00,
                                {customerDiscountValue.ToString("F4", System.Globalization.CultureInfo.InvariantCulture)}, -10.00, 10.00, 1, 0, 'Customer data'
                            );
                        ";
                        ExecuteNonQuery(connection, sqlCustomer);
                    }

                    // pentru fiecare order
                    for (int o = 1; o <= 3000; o++)
                    {
                        // The ordering customer is drawn from 1..3000, so a customer can end up
                        // with several orders or with none; ExecuteOrderStatusTransaction looks
                        // for the highest o_id among them.
                        int customerIdForOrder = random.Next(1, 3001);
                        // Next(5, 15) excludes 15, so each preloaded order has 5 to 14 lines; the
                        // same count is stored in o_ol_cnt and drives the line loop below.
                        int olCount = random.Next(5, 15);
                        // TPC-C spec: orders 2101-3000 are undelivered (NULL carrier and NULL delivery date)
                        int carrierId = (o < 2101) ? random.Next(1, 11) : 0; // 0 means NULL
                        // Orders 1..2100 get a carrier from 1..10, and orders 2101..3000 get the
                        // literal NULL; for example o = 2100 counts as delivered and o = 2101 does
                        // not.
                        string sqlOrder = $@"
                            INSERT INTO tpcc_test.orders (o_id, o_d_id, o_w_id, o_c_id, o_entry_d, o_carrier_id, o_ol_cnt, o_all_local)
                            VALUES (
                                {o}, {d}, {w}, {customerIdForOrder}, CURRENT_TIMESTAMP,
                                {(carrierId > 0 ? carrierId.ToString() : "NULL")}, {olCount}, 1
                            );
                        ";
                        ExecuteNonQuery(connection, sqlOrder);

                        // For orders 2101+ (undelivered), add to new_order table
                        if (o >= 2101)
                        {
                            // Each undelivered order also gets a new_order row, which makes 900
                            // per district. ExecuteDeliveryTransaction drains this queue oldest
                            // first.
                            string sqlNewOrder = $@"
                                INSERT INTO tpcc_test.new_order (no_o_id, no_d_id, no_w_id)
                                VALUES ({o}, {d}, {w});
                            ";
                            ExecuteNonQuery(connection, sqlNewOrder);
                        }

                        for (int ol = 1; ol <= olCount; ol++)
                        {
                            // The supplying warehouse is the order's own warehouse, which matches
                            // the o_all_local = 1 written on the order.
                            int itemId = random.Next(1, numItems + 1);
                            // Generare ol_amount decimal
                            decimal olAmountValue = random.Next(1, 10000) / 100.0m;

                            // ol_amount runs from 0.01 to 99.99 and the quantity is fixed at 5.
                            // The delivery date follows the order: a timestamp when carrierId > 0,
                            // NULL otherwise. Lines of undelivered orders keep NULL until
                            // ExecuteDeliveryTransaction stamps them.
                            string sqlOrderLine = $@"
                                INSERT INTO tpcc_test.order_line (ol_o_id, ol_d_id, ol_w_id, ol_number, ol_i_id, ol_supply_w_id, ol_delivery_d, ol_quantity, ol_amount, ol_dist_info)
                                VALUES (
                                    {o}, {d}, {w}, {ol}, {itemId}, {w},
                                    {(carrierId > 0 ? "CURRENT_TIMESTAMP" : "NULL")},
                                    5, {olAmountValue.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)}, 'ol_dist_info'
                                );
                            ";
                            ExecuteNonQuery(connection, sqlOrderLine);
                        }
                    }
                }
            }
        }

        // generare LastName
        private string GenerateLastName(int customerId)
        {
            string[] syllables = { "BAR", "OUGHT", "ABLE", "PRI", "PRES", "ESE", "ANTI", "CALLY", "ATION", "EING" };
            // Only the last three decimal digits of the id choose the syllables. For ids 1..3000
            // the index is 0..999: 371 gives digits 3, 7 and 1 and the name PRICALLYOUGHT, and
            // 1000 gives 0, 0 and 0 and BARBARBAR. None of the syllables contains a single quote,
            // so the name can sit inside a quoted SQL literal unchanged.
            int index = customerId % 1000;
            int part1 = index / 100;
            int part2 = (index / 10) % 10;
            int part3 = index % 10;
            return syllables[part1] + syllables[part2] + syllables[part3];
        }
        
        /// <summary>
        /// Rulează benchmark TPC-C simplificat - executa tranzactii standard
        /// </summary>
        private Dictionary<string, string> RulareBenchmarkTPC(NpgsqlConnection connection, int numTransactions)
        {
            Random random = new Random();
            // sw spans the whole loop, including dispatch and bookkeeping, and is the base for the
            // overall tps and the average latency.
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            
            int successCount = 0;
            int failCount = 0;
            int newOrderCount = 0, paymentCount = 0, orderStatusCount = 0, deliveryCount = 0, stockLevelCount = 0;
            double newOrderTime = 0, paymentTime = 0, orderStatusTime = 0, deliveryTime = 0, stockLevelTime = 0;

            for (int i = 0; i < numTransactions; i++)
            {
                // Next(100) returns 0..99. The if-chain below splits it into the bands 0-44,
                // 45-87, 88-91, 92-95 and 96-99, which is 45, 43, 4, 4 and 4 out of 100.
                int txType = random.Next(100); // 0-99
                
                // txSw starts just before the transaction call and is read right after it returns,
                // so each per-type time sums only the durations of that type's calls. Stopping it
                // in finally does not change sums that were already taken.
                System.Diagnostics.Stopwatch txSw = System.Diagnostics.Stopwatch.StartNew();
                bool success = false;

                try
                {
                    // TPC-C benchmark realistic distribution: NewOrder 45%, Payment 43%, OrderStatus 4%, Delivery 4%, StockLevel 4%
                    if (txType < 45) // 45% New Order
                    {
                        success = ExecuteNewOrderTransaction(connection, random);
                        // A type's count goes up whether its call succeeded or failed, so the
                        // per-type rates below include failed attempts.
                        newOrderCount++;
                        newOrderTime += txSw.Elapsed.TotalSeconds;
                    }
                    else if (txType < 88) // 43% Payment
                    {
                        success = ExecutePaymentTransaction(connection, random);
                        paymentCount++;
                        paymentTime += txSw.Elapsed.TotalSeconds;
                    }
                    else if (txType < 92) // 4% Order Status
                    {
                        success = ExecuteOrderStatusTransaction(connection, random);
                        orderStatusCount++;
                        orderStatusTime += txSw.Elapsed.TotalSeconds;
                    }
                    else if (txType < 96) // 4% Delivery
                    {
                        success = ExecuteDeliveryTransaction(connection, random);
                        deliveryCount++;
                        deliveryTime += txSw.Elapsed.TotalSeconds;
                    }
                    else // 4% Stock Level
                    {
                        success = ExecuteStockLevelTransaction(connection, random);
                        stockLevelCount++;
                        stockLevelTime += txSw.Elapsed.TotalSeconds;
                    }

                    // The Execute methods catch their own exceptions and return false, so failures
                    // are normally counted in this branch; the catch below only counts an
                    // exception that escapes this try block.
                    if (success) successCount++;
                    else failCount++;
                }
                catch
                {
                    failCount++;
                }
                finally
                {
                    txSw.Stop();
                }
            }

            sw.Stop();
            double totalTime = sw.Elapsed.TotalSeconds;
            // tps divides the successful transactions by the whole wall time, so 980 successes in
            // 20.0 s give 49.00. avgLatency divides that same time by all attempts, in
            // milliseconds, so 1000 attempts in 20.0 s give 20.00. Both are double divisions, so
            // numTransactions = 0 throws nothing and produces infinity or NaN instead.
            double tps = successCount / totalTime;
            double avgLatency = (totalTime / numTransactions) * 1000;

            // These values use F2 in the current culture, unlike the SQL literals. Each per-type
            // rate is the type's count divided by its summed time, or "0" when the type never ran;
            // for example 450 New Orders taking 9.0 s in total give neworder_tps 50.00.
            var results = new Dictionary<string, string>
            {
                { "total_transactions", numTransactions.ToString() },
                { "successful_transactions", successCount.ToString() },
                { "failed_transactions", failCount.ToString() },
                { "total_time", totalTime.ToString("F2") },
                { "tps", tps.ToString("F2") },
                { "avg_latency", avgLatency.ToString("F2") },
                { "neworder_tps", newOrderCount > 0 ? (newOrderCount / newOrderTime).ToString("F2") : "0" },
                { "payment_tps", paymentCount > 0 ? (paymentCount / paymentTime).ToString("F2") : "0" },
                { "orderstatus_tps", orderStatusCount > 0 ? (orderStatusCount / orderStatusTime).ToString("F2") : "0" },
                { "delivery_tps", deliveryCount > 0 ? (deliveryCount / deliveryTime).ToString("F2") : "0" },
                { "stocklevel_tps", stockLevelCount > 0 ? (stockLevelCount / stockLevelTime).ToString("F2") : "0" }
            };

            return results;
        }

        /// <summary>
        /// Tranzacție New Order (TPC-C standard)
        /// </summary>
        private bool ExecuteNewOrderTransaction(NpgsqlConnection connection, Random rand)
        {
            // No NpgsqlTransaction is begun, so each statement commits on its own. Statements that
            // ran before an exception stay applied when false is returned.
            try
            {
                // Next excludes its upper bound, which gives warehouse 1..2, district 1..10,
                // customer 1..3000 and 5..15 order lines. These ranges match what PopulareDateTPC
                // creates when numWarehouses is 2.
                int warehouseId = rand.Next(1, 3); // 2 depozite
                int districtId = rand.Next(1, 11); // 10 districte
                int customerId = rand.Next(1, 3001); // 3000 clienți
                int olCount = rand.Next(5, 16); // 5-15 articole

                // One command object is reused for every statement by replacing CommandText, and
                // each statement runs on the caller's open connection with a 30-second timeout.
                using (var cmd = new NpgsqlCommand())
                {
                    cmd.Connection = connection;
                    cmd.CommandTimeout = 30;

                    // Get next order ID from district
                    cmd.CommandText = $"SELECT d_next_o_id FROM tpcc_test.district WHERE d_w_id = {warehouseId} AND d_id = {districtId};";
                    // The district counter is read and then written back plus one, in two separate
                    // statements. With the preloaded 3001, the first New Order in a district
                    // creates order 3001 and leaves the counter at 3002.
                    int nextOrderId = Convert.ToInt32(cmd.ExecuteScalar());

                    // Update district next order ID
                    cmd.CommandText = $"UPDATE tpcc_test.district SET d_next_o_id = {nextOrderId + 1} WHERE d_w_id = {warehouseId} AND d_id = {districtId};";
                    cmd.ExecuteNonQuery();

                    // Insert order (o_carrier_id = NULL for undelivered orders)
                    cmd.CommandText = $@"
                        INSERT INTO tpcc_test.orders (o_id, o_d_id, o_w_id, o_c_id, o_entry_d, o_carrier_id, o_ol_cnt, o_all_local)
                        VALUES (
                            {nextOrderId}, {districtId}, {warehouseId}, {customerId}, CURRENT_TIMESTAMP, NULL, {olCount}, 1
                        );
                    ";
                    // The order is inserted as undelivered, with a NULL carrier, and then queued
                    // in new_order so that ExecuteDeliveryTransaction can pick it up.
                    cmd.ExecuteNonQuery();

                    // Insert into new_order table
                    cmd.CommandText = $"INSERT INTO tpcc_test.new_order (no_o_id, no_d_id, no_w_id) VALUES ({nextOrderId}, {districtId}, {warehouseId});";
                    cmd.ExecuteNonQuery();

                    // Insert order lines and update stock
                    for (int ol = 1; ol <= olCount; ol++)
                    {
                        // Item ids 1..1000 match the 1000 items PopulareDateTPC inserts, and the
                        // quantity is 1..10.
                        int itemId = rand.Next(1, 1001); // 1000 articole
                        int quantity = rand.Next(1, 11);

                        // Each line is stored with ol_amount 0.00 and no delivery date. The item's
                        // stock in the ordering warehouse then drops by the quantity while its YTD
                        // and order count grow; for example quantity 4 on s_quantity 50 leaves 46.
                        cmd.CommandText = $@"
                            INSERT INTO tpcc_test.order_line (ol_o_id, ol_d_id, ol_w_id, ol_number, ol_i_id, ol_supply_w_id, ol_delivery_d, ol_quantity, ol_amount, ol_dist_info)
                            VALUES (
                                {nextOrderId}, {districtId}, {warehouseId}, {ol}, {itemId}, {warehouseId}, NULL,
                                {quantity}, 0.00, 'ol_dist_info'
                            );
                        ";
                        cmd.ExecuteNonQuery();

                        // Update stock quantity
                        cmd.CommandText = $@"
                            UPDATE tpcc_test.stock
                            SET s_quantity = s_quantity - {quantity}, s_ytd = s_ytd + {quantity}, s_order_cnt = s_order_cnt + 1
                            WHERE s_w_id = {warehouseId} AND s_i_id = {itemId};
                        ";
                        cmd.ExecuteNonQuery();
                    }
                }

                // True only means that no statement threw. Affected row counts are not checked, so
                // an update that matches no row still counts as a success.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tranzacție Payment (TPC-C standard)
        /// </summary>
        private bool ExecutePaymentTransaction(NpgsqlConnection connection, Random rand)
        {
            try
            {
                int warehouseId = rand.Next(1, 3);
                int districtId = rand.Next(1, 11);
                int customerId = rand.Next(1, 3001);
                // Next(100, 500000) gives 100..499999. Dividing by 100.0 as a double and casting
                // gives 1.00 to 4999.99; for example 123456 becomes 1234.56.
                decimal paymentAmount = (decimal)(rand.Next(100, 500000) / 100.0); // 1.00 - 5000.00

                // The amount is added to the warehouse and district YTD, subtracted from the
                // customer's balance, added to the customer's YTD payments and then recorded in
                // history. The four statements run in that order, each committing on its own.
                using (var cmd = new NpgsqlCommand())
                {
                    cmd.Connection = connection;
                    cmd.CommandTimeout = 30;

                    // Update warehouse YTD
                    cmd.CommandText = $"UPDATE tpcc_test.warehouse SET w_ytd = w_ytd + {paymentAmount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} WHERE w_id = {warehouseId};";
                    cmd.ExecuteNonQuery();

                    // Update district YTD
                    cmd.CommandText = $"UPDATE tpcc_test.district SET d_ytd = d_ytd + {paymentAmount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} WHERE d_w_id = {warehouseId} AND d_id = {districtId};";
                    cmd.ExecuteNonQuery();

                    // Update customer
                    cmd.CommandText = $@"
                        UPDATE tpcc_test.customer
                        SET c_balance = c_balance - {paymentAmount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)},
                            c_ytd_payment = c_ytd_payment + {paymentAmount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)},
                            c_payment_cnt = c_payment_cnt + 1
                        WHERE c_w_id = {warehouseId} AND c_d_id = {districtId} AND c_id = {customerId};
                    ";
                    cmd.ExecuteNonQuery();

                    // Insert history
                    cmd.CommandText = $@"
                        INSERT INTO tpcc_test.history (h_c_id, h_c_d_id, h_c_w_id, h_d_id, h_w_id, h_date, h_amount, h_data)
                        VALUES (
                            {customerId}, {districtId}, {warehouseId}, {districtId}, {warehouseId}, CURRENT_TIMESTAMP, {paymentAmount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)}, 'Payment data'
                        );
                    ";
                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tranzacție Order Status (TPC-C standard)
        /// </summary>
        private bool ExecuteOrderStatusTransaction(NpgsqlConnection connection, Random rand)
        {
            try
            {
                // A random customer in district 1..10 of warehouse 1 or 2 is chosen, and the query
                // below asks for that customer's most recent order, the one with the highest o_id.
                int warehouseId = rand.Next(1, 3);
                int districtId = rand.Next(1, 11);
                int customerId = rand.Next(1, 3001);

                using (var cmd = new NpgsqlCommand())
                {
                    cmd.Connection = connection;
                    cmd.CommandTimeout = 30;

                    // Get last order
                    cmd.CommandText = $@"
                        SELECT o_id, o_carrier_id, o_entry_d
                        FROM tpcc_test.orders
                        WHERE o_w_id = {warehouseId} AND o_d_id = {districtId} AND o_c_id = {customerId}
                        ORDER BY o_id DESC
                        LIMIT 1;
                    ";
                    
                    // The reader is closed without reading any row, so the result is dropped and
                    // only running the query counts toward the measured time.
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Close();
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tranzacție Delivery (TPC-C standard)
        /// </summary>
        private bool ExecuteDeliveryTransaction(NpgsqlConnection connection, Random rand)
        {
            try
            {
                // The single carrier drawn here, from 1..10, is written to every order this call
                // delivers, across all ten districts of one warehouse.
                int warehouseId = rand.Next(1, 3);
                int carrierId = rand.Next(1, 11);

                using (var cmd = new NpgsqlCommand())
                {
                    cmd.Connection = connection;
                    cmd.CommandTimeout = 30;

                    // Process up to 10 districts
                    for (int d = 1; d <= 10; d++)
                    {
                        // Get oldest new order
                        cmd.CommandText = $@"
                            SELECT no_o_id FROM tpcc_test.new_order
                            WHERE no_w_id = {warehouseId} AND no_d_id = {d}
                            ORDER BY no_o_id ASC LIMIT 1;
                        ";
                        // ExecuteScalar returns null when the district has no queued order, and
                        // that district is then skipped. Otherwise the lowest no_o_id is
                        // delivered, which is 2101 right after population.
                        var result = cmd.ExecuteScalar();
                        
                        if (result != null)
                        {
                            // The order leaves the new_order queue first, then gets its carrier,
                            // and its lines get a delivery timestamp. The next call for that
                            // district then finds the following order, for example 2102.
                            int orderId = Convert.ToInt32(result);

                            // Delete from new_order
                            cmd.CommandText = $"DELETE FROM tpcc_test.new_order WHERE no_w_id = {warehouseId} AND no_d_id = {d} AND no_o_id = {orderId};";
                            cmd.ExecuteNonQuery();

                            // Update order
                            cmd.CommandText = $"UPDATE tpcc_test.orders SET o_carrier_id = {carrierId} WHERE o_w_id = {warehouseId} AND o_d_id = {d} AND o_id = {orderId};";
                            cmd.ExecuteNonQuery();

                            // Update order lines (delivery date)
                            cmd.CommandText = $"UPDATE tpcc_test.order_line SET ol_delivery_d = CURRENT_TIMESTAMP WHERE ol_w_id = {warehouseId} AND ol_d_id = {d} AND ol_o_id = {orderId};";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                // True is also returned when none of the ten districts had an order to deliver.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tranzacție Stock Level (TPC-C standard)
        /// </summary>
        private bool ExecuteStockLevelTransaction(NpgsqlConnection connection, Random rand)
        {
            try
            {
                int warehouseId = rand.Next(1, 3);
                int districtId = rand.Next(1, 11);
                // The threshold from 10..20 is compared with s_quantity. Preloaded stock starts at
                // 10..99 and goes down with each New Order line.
                int threshold = rand.Next(10, 21);

                using (var cmd = new NpgsqlCommand())
                {
                    cmd.Connection = connection;
                    cmd.CommandTimeout = 30;

                    // Get district next_o_id
                    cmd.CommandText = $"SELECT d_next_o_id FROM tpcc_test.district WHERE d_w_id = {warehouseId} AND d_id = {districtId};";
                    // The window is the 20 orders just below d_next_o_id: with 3021 it covers o_id
                    // 3001 through 3020.
                    int nextOrderId = Convert.ToInt32(cmd.ExecuteScalar());

                    // Count low-stock items
                    cmd.CommandText = $@"
                        SELECT COUNT(DISTINCT s_i_id)
                        FROM tpcc_test.order_line ol, tpcc_test.stock s
                        WHERE ol_w_id = {warehouseId} AND ol_d_id = {districtId} AND ol_o_id < {nextOrderId} AND ol_o_id >= {nextOrderId - 20}
                        AND s_w_id = {warehouseId} AND s_i_id = ol_i_id AND s_quantity < {threshold};
                    ";
                    // The server computes the count of distinct low-stock items among those
                    // orders' lines, but the value is not kept; only the time the query takes
                    // reaches the benchmark.
                    cmd.ExecuteScalar();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        private void btnSpatiuUtilizat_Leave(object sender, EventArgs e)
        {

        }
        private void btnListaProcese_Leave(object sender, EventArgs e)
        {

        }
        private void btn1GB_Leave(object sender, EventArgs e)
        {

        }
        private void btnListaActive_Leave(object sender, EventArgs e)
        {

        }
        private void btnTabeleMari_Leave(object sender, EventArgs e)
        {

        }
        private void btnSeqScan_Leave(object sender, EventArgs e)
        {

        }
        private void btnSetari_Leave(object sender, EventArgs e)
        {

        }
        private bool EsteConexiuneLocala()
        {
            // The host combo box text is passed through ExtrageHost before comparison, and an
            // empty result is handled just below.
            string host = ExtrageHost(comboBoxHost.Text);

            // Daca e gol, vedem ca localhost
            if (string.IsNullOrEmpty(host))
                host = "localhost";

            // Verificam varianta pentru localhost
            host = host.ToLower();
            return host == "localhost" || host == "127.0.0.1" || host == "::1";
        }
    }
}
