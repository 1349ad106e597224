# Sample flow profile for stubs/spirometer: lines of "seconds from to", flow in L/s going
# linearly from "from" to "to", negative for breathing out. Rest, then three forced
# expirations (about 3.75, 4.6 and 4.15 L), each followed by a breath in and rest.
5 0 0
0.1 0 -5
0.9 -5 -1
1.6 -1 0
0.3 0 3
1 3 0
2 0 0
0.1 0 -6
1.0 -6 -1
1.6 -1 0
0.3 0 3
1 3 0
2 0 0
0.1 0 -7
0.7 -7 -1
2 -1 0
0.3 0 3
1 3 0
2 0 0
